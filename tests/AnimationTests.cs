using System;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace Tests
{
    public class AnimationTests
    {
        static CustomAvatarAnimationPlayer Load(string clip, double cutMilliseconds)
        {
            ContentManager content = new ContentManager(new GameServiceContainer(), Path());
            CustomAvatarAnimationData data = content.Load<CustomAvatarAnimationData>("AvatarAnimations/" + clip);
            return new CustomAvatarAnimationPlayer(data.Name, data.Length - TimeSpan.FromMilliseconds(cutMilliseconds),
                                                   data.Keyframes, data.ExpressionKeyframes);
        }

        static string Path()
        {
            return System.IO.Path.Combine(AppContext.BaseDirectory, "Content");
        }

        [Fact]
        public void RunLoopsPastBothFootstepsAndJumpHoldsAtItsEnd()
        {
            CustomAvatarAnimationPlayer run = Load("Run", 0);
            Assert.True(run.Length.TotalMilliseconds > 420);
            run.Update(run.Length + TimeSpan.FromMilliseconds(30), true);
            Assert.Equal(30, run.CurrentPosition.TotalMilliseconds, 3);

            // The game starts the jump 700 ms in, at 0.8 speed, and holds the swirl at 970 ms.
            CustomAvatarAnimationPlayer jump = Load("Jump", 700);
            Assert.True(jump.Length.TotalMilliseconds > 970);
            jump.CurrentPosition = TimeSpan.FromMilliseconds(700);
            jump.Speed = 0.8;
            jump.Update(TimeSpan.FromMilliseconds(100), false);
            Assert.Equal(780, jump.CurrentPosition.TotalMilliseconds, 3);
            jump.Update(TimeSpan.FromSeconds(10), false);
            Assert.Equal(jump.Length, jump.CurrentPosition);
        }

        [Fact]
        public void SettingThePositionPosesTheBonesAtOnce()
        {
            CustomAvatarAnimationPlayer run = Load("Run", 0);
            run.CurrentPosition = TimeSpan.Zero;
            Matrix rest = run.BoneTransforms[0];
            run.CurrentPosition = TimeSpan.FromMilliseconds(200);
            Assert.NotEqual(rest, run.BoneTransforms[0]);
            // Halfway between two keyframes the bone is halfway between their poses.
            run.CurrentPosition = TimeSpan.FromMilliseconds(100);
            Matrix half = run.BoneTransforms[0];
            run.CurrentPosition = TimeSpan.FromMilliseconds(200);
            Assert.Equal((rest.M23 + run.BoneTransforms[0].M23) / 2, half.M23, 4);
            Assert.Equal(Matrix.Identity, run.BoneTransforms[70]);
        }
    }
}
