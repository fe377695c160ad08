// Stand-in for Accord.NET (not served here): ranges, scaling and the matrix sums that src/ calls.
using System;

namespace Accord
{
    /// <summary>A closed range of doubles.</summary>
    [Serializable]
    public struct DoubleRange
    {
        public double Min { get; set; }
        public double Max { get; set; }

        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Length { get { return Max - Min; } }
    }
}

namespace Accord.Math
{
    public static class Vector
    {
        /// <summary>Maps value linearly from the range from onto the range to.</summary>
        public static double Scale(double value, DoubleRange from, DoubleRange to)
        {
            if (from.Length == 0) return to.Min;
            return (value - from.Min) * to.Length / from.Length + to.Min;
        }

        public static double[] Scale(double[] values, DoubleRange from, DoubleRange to)
        {
            double[] result = new double[values.Length];
            for (int i = 0; i < values.Length; i++) result[i] = Scale(values[i], from, to);
            return result;
        }
    }

    public static class Matrix
    {
        public static int Sum(int[] values)
        {
            int sum = 0;
            foreach (int v in values) sum += v;
            return sum;
        }

        public static double Sum(double[] values)
        {
            double sum = 0;
            foreach (double v in values) sum += v;
            return sum;
        }

        public static double Min(double[] values)
        {
            double min = double.PositiveInfinity;
            foreach (double v in values) if (v < min) min = v;
            return min;
        }
    }
}

namespace Accord.Math.Optimization.Losses
{
    /// <summary>Mean squared error between expected and actual outputs.</summary>
    public class SquareLoss
    {
        private readonly double[][] expected;

        public SquareLoss(double[][] expected)
        {
            this.expected = expected;
        }

        public double Loss(double[][] actual)
        {
            double sum = 0;
            int count = 0;
            for (int i = 0; i < expected.Length; i++)
            {
                for (int j = 0; j < expected[i].Length; j++)
                {
                    double d = actual[i][j] - expected[i][j];
                    sum += d * d;
                    count++;
                }
            }
            return count == 0 ? 0 : sum / count;
        }
    }
}

namespace Accord.IO
{
    /// <summary>
    /// This stub has only None. Accord's enum also has GZip, for which Accord's Serializer
    /// decompresses the stream before deserialising it.
    /// </summary>
    public enum SerializerCompression
    {
        None
    }

    public static class Serializer
    {
        /// <summary>Reads an object written by the binary formatter, with the types that the binder lets through.</summary>
        public static T Load<T>(System.IO.Stream stream, System.Runtime.Serialization.SerializationBinder binder, SerializerCompression compression)
        {
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = binder };
            return (T)formatter.Deserialize(stream);
        }
    }
}
