// Outside sample code (the bloom post-process sample): the game only declares a field of this
// type and removes components by its name, so the type alone stands here.
namespace BloomPostprocess
{
    public class BloomComponent
    {
    }
}
