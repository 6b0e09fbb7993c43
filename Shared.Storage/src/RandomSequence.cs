using System;
using System.Globalization;

namespace Shared.Storage
{
    /// <summary>
    /// A position in a sequence: a counter that grows by one per step, plus a random value that
    /// tells apart two steps made from the same position on different devices. Written as
    /// "sequence.randomValue".
    /// </summary>
    public sealed class RandomSequence : IEquatable<RandomSequence>
    {
        private static readonly Random Random = new Random();

        public int Sequence { get; }

        public int RandomValue { get; }

        public RandomSequence(int sequence, int randomValue)
        {
            Sequence = sequence;
            RandomValue = randomValue;
        }

        /// <summary>
        /// The first position: sequence 1 with a new random value.
        /// </summary>
        public static RandomSequence Create()
        {
            return new RandomSequence(1, NextRandomValue());
        }

        /// <summary>
        /// The next position: sequence + 1 with a new random value.
        /// </summary>
        public RandomSequence Next()
        {
            return new RandomSequence(Sequence + 1, NextRandomValue());
        }

        public string Format()
        {
            return Sequence.ToString(CultureInfo.InvariantCulture) + "." + RandomValue.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns null for null; throws FormatException for text not written by Format.
        /// </summary>
        public static RandomSequence Parse(string value)
        {
            if (value == null)
                return null;

            var parts = value.Split('.');
            if (parts.Length != 2)
                throw new FormatException($"Invalid random sequence '{value}'.");

            return new RandomSequence(
                int.Parse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture),
                int.Parse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture));
        }

        public bool Equals(RandomSequence other)
        {
            return !ReferenceEquals(other, null) && Sequence == other.Sequence && RandomValue == other.RandomValue;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RandomSequence);
        }

        public override int GetHashCode()
        {
            return (Sequence * 397) ^ RandomValue;
        }

        public override string ToString()
        {
            return Format();
        }

        private static int NextRandomValue()
        {
            lock (Random)
                return Random.Next(1, int.MaxValue);
        }
    }
}
