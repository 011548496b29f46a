// Outside sample code (the custom avatar animation sample), written here from its callers: a
// clip of bone and expression keyframes, its .xnb reader, and a player that poses every avatar
// bone at its current position.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    public class AvatarKeyFrame
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;

        public AvatarKeyFrame(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }
    }

    public class AvatarExpressionKeyFrame
    {
        public TimeSpan Time;
        public AvatarExpression Expression;

        public AvatarExpressionKeyFrame(TimeSpan time, AvatarExpression expression)
        {
            Time = time;
            Expression = expression;
        }
    }

    public class CustomAvatarAnimationData
    {
        public string Name { get; protected set; }
        public TimeSpan Length { get; protected set; }
        public List<AvatarKeyFrame> Keyframes { get; protected set; }
        public List<AvatarExpressionKeyFrame> ExpressionKeyframes { get; protected set; }

        public CustomAvatarAnimationData(string name, TimeSpan length, List<AvatarKeyFrame> keyframes,
                                         List<AvatarExpressionKeyFrame> expressionKeyframes)
        {
            Name = name;
            Length = length;
            Keyframes = keyframes;
            ExpressionKeyframes = expressionKeyframes;
        }
    }

    public class CustomAvatarAnimationDataReader : ContentTypeReader<CustomAvatarAnimationData>
    {
        protected override CustomAvatarAnimationData Read(ContentReader input, CustomAvatarAnimationData existingInstance)
        {
            string name = input.ReadString();
            TimeSpan length = TimeSpan.FromTicks(input.ReadInt64());
            List<AvatarKeyFrame> keyframes = new List<AvatarKeyFrame>();
            for (int n = input.ReadInt32(); n > 0; n--)
                keyframes.Add(new AvatarKeyFrame(input.ReadInt32(), TimeSpan.FromTicks(input.ReadInt64()), input.ReadMatrix()));
            List<AvatarExpressionKeyFrame> expressions = new List<AvatarExpressionKeyFrame>();
            for (int n = input.ReadInt32(); n > 0; n--)
            {
                TimeSpan time = TimeSpan.FromTicks(input.ReadInt64());
                AvatarExpression expression = new AvatarExpression();
                expression.Mouth = (AvatarMouth)input.ReadByte();
                expression.LeftEye = (AvatarEye)input.ReadByte();
                expression.RightEye = (AvatarEye)input.ReadByte();
                expressions.Add(new AvatarExpressionKeyFrame(time, expression));
            }
            return new CustomAvatarAnimationData(name, length, keyframes, expressions);
        }
    }

    public class CustomAvatarAnimationPlayer : CustomAvatarAnimationData
    {
        readonly Matrix[] bones = new Matrix[AvatarRenderer.BoneCount];
        TimeSpan currentPosition;

        /// <summary>
        /// Playback rate applied to the elapsed time in Update.
        /// </summary>
        public double Speed = 1;

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, List<AvatarKeyFrame> keyframes,
                                           List<AvatarExpressionKeyFrame> expressionKeyframes)
            : base(name, length, keyframes, expressionKeyframes)
        {
            CurrentPosition = TimeSpan.Zero;
        }

        public ReadOnlyCollection<Matrix> BoneTransforms
        {
            get { return new ReadOnlyCollection<Matrix>(bones); }
        }

        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set
            {
                currentPosition = value;
                Pose();
            }
        }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = currentPosition + TimeSpan.FromTicks((long)(elapsedAnimationTime.Ticks * Speed));
            if (position >= Length)
                position = loop && Length > TimeSpan.Zero ? TimeSpan.FromTicks(position.Ticks % Length.Ticks) : Length;
            CurrentPosition = position;
        }

        /// <summary>
        /// Each bone blends between its keyframes on either side of the current position; a bone
        /// without keyframes rests at identity.
        /// </summary>
        void Pose()
        {
            for (int b = 0; b < bones.Length; b++)
            {
                AvatarKeyFrame before = null, after = null;
                foreach (AvatarKeyFrame key in Keyframes)
                {
                    if (key.Bone != b)
                        continue;
                    if (key.Time <= currentPosition && (before == null || key.Time >= before.Time))
                        before = key;
                    if (key.Time >= currentPosition && (after == null || key.Time < after.Time))
                        after = key;
                }
                if (before == null && after == null)
                    bones[b] = Matrix.Identity;
                else if (before == null || after == null || after.Time == before.Time)
                    bones[b] = (before ?? after).Transform;
                else
                    bones[b] = Matrix.Lerp(before.Transform, after.Transform,
                        (float)((currentPosition - before.Time).Ticks / (double)(after.Time - before.Time).Ticks));
            }
        }
    }
}
