/*
 * Exercises a genetic algorithm that treats each double as a 64-bit string. The tests cover the
 * random first generation, crossover of bit patterns at a locus, fitness evaluation, rank-weighted
 * selection and breeding, mutation, console and file output, and the full program run. Bits and
 * CaptureConsole are the shared helpers: the first lets results be compared by exact bit pattern,
 * and the second swaps the process-wide Console.Out so printed text can be checked as a string.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Barriers.Tests
{
    /// <summary>
    /// One class, so the tests that capture Console output never run in parallel.
    /// </summary>
    public class GAHelperTests
    {
        /// <summary>
        /// Comparing raw bits rather than doubles keeps patterns such as all ones, which is a NaN,
        /// checkable, since NaN never equals itself.
        /// </summary>
        static ulong Bits(double x) => BitConverter.DoubleToUInt64Bits(x);

        static string CaptureConsole(Action action)
        {
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(previous); }
            return writer.ToString();
        }

        [Fact]
        public void FillFirstGenerationSetsAllSixtyFourBitsAtRandom()
        {
            double[] specimens = new double[64];
            GAHelper.FillFirstGeneration(specimens);

            // Every bit, sign and exponent too, is set in some specimen and clear in another.
            Assert.Equal(ulong.MaxValue, specimens.Aggregate(0UL, (a, x) => a | Bits(x)));
            Assert.Equal(0UL, specimens.Aggregate(ulong.MaxValue, (a, x) => a & Bits(x)));
        }

        [Fact]
        public void CrossBytesSwapsTheBitsAboveTheLocus()
        {
            double d1 = 1.5, d2 = -2.25;
            // Locus 52 swaps bits 52 to 63, the sign and exponent, and keeps the 52 mantissa bits.
            // The mantissa of 1.5 under the sign and exponent of -2.25 (negative, times 2) gives
            // -3.0; the mantissa of -2.25 (1.125) under those of 1.5 gives 1.125.
            GAHelper.CrossBytes(ref d1, ref d2, 52);
            Assert.Equal(-3.0, d1);
            Assert.Equal(1.125, d2);

            Assert.Throws<ArgumentOutOfRangeException>(() => GAHelper.CrossBytes(ref d1, ref d2, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => GAHelper.CrossBytes(ref d1, ref d2, 64));
        }

        [Fact]
        public void CrossBytesWithoutLocusCrossesAtARandomLocus()
        {
            double zeros = 0.0, ones = BitConverter.UInt64BitsToDouble(ulong.MaxValue);
            GAHelper.CrossBytes(ref zeros, ref ones);

            // The second value keeps its low bits: a run of 1 to 62 ones, and the first its complement.
            ulong low = Bits(ones);
            // Crossing all zeros with all ones leaves the second value with ones below the locus
            // only, so the popcount bounds where the random locus fell.
            Assert.InRange(System.Numerics.BitOperations.PopCount(low), 1, 62);
            // A run of ones starting at bit 0 plus one carries into a single clear bit, so the AND
            // is zero: 0b0111 & 0b1000 = 0.
            Assert.Equal(0UL, low & (low + 1));
            Assert.Equal(~low, Bits(zeros));
        }

        [Fact]
        public void EvaluateValuesAppliesTheFunctionToEachValue()
        {
            double[] values = GAHelper.EvaluateValues(new[] { 0.0, 1.0796, -2.0 });

            Assert.Equal(0.0, values[0]);
            // 1.0796 is rounded, so that point is only checked to 0.01.
            Assert.Equal(851.24, values[1], 0.01);
            Assert.Equal(-500.0 * Math.Sin(4.0), values[2], 1e-9);
        }

        [Fact]
        public void GetRandomSpecimenDrawsHigherScoresMoreOften()
        {
            double[] parameters = { 10, 20, 30, 40 };
            double[] values = { 3, 1, 4, 2 };
            double[] draws = Enumerable.Range(0, 10000)
                .Select(_ => GAHelper.GetRandomSpecimen(parameters, values)).ToArray();

            // Ranked from lowest score: 20, 40, 10, 30, drawn 1, 2, 3 and 4 times in 10.
            Assert.All(draws, d => Assert.Contains(d, parameters));
            // Windows of ±500 around the expected 1000, 2000, 3000 and 4000 draws allow for random
            // spread.
            Assert.InRange(draws.Count(d => d == 20), 500, 1500);
            Assert.InRange(draws.Count(d => d == 40), 1500, 2500);
            Assert.InRange(draws.Count(d => d == 10), 2500, 3500);
            Assert.InRange(draws.Count(d => d == 30), 3500, 4500);

            // The second of two draws in a row does not depend on the first: over the quarters of
            // 16 ranked specimens, chi-square stays near its 9 degrees of freedom.
            double[] ranked = Enumerable.Range(0, 16).Select(i => (double)i).ToArray();
            // Parameters and values are both 0 to 15, so each draw equals its own rank, and
            // dividing by 4 buckets it into a quarter 0 to 3.
            var pairs = Enumerable.Range(0, 100000).Select(_ => (a: (int)GAHelper.GetRandomSpecimen(ranked, ranked) / 4,
                b: (int)GAHelper.GetRandomSpecimen(ranked, ranked) / 4)).ToArray();
            double chiSquare = 0;
            for (int a = 0; a < 4; a++)
                for (int b = 0; b < 4; b++)
                {
                    // Under independence a cell expects row total times column total over the
                    // number of pairs.
                    double expected = pairs.Count(p => p.a == a) * pairs.Count(p => p.b == b) / (double)pairs.Length;
                    chiSquare += Math.Pow(pairs.Count(p => p.a == a && p.b == b) - expected, 2) / expected;
                }
            // The bound sits far above the mean of 9, so only a clear dependence between draws
            // fails the test.
            Assert.InRange(chiSquare, 0, 40);
        }

        [Fact]
        public void NewGenerationFillsPairsWithCrossedParents()
        {
            double ones = BitConverter.UInt64BitsToDouble(ulong.MaxValue);
            // Parents alternate all-zero and all-one, so every crossover result is recognisable by
            // its bits.
            double[] parameters = Enumerable.Range(0, 64).Select(i => i % 2 == 0 ? 0.0 : ones).ToArray();
            double[] values = Enumerable.Range(0, 64).Select(i => (double)i).ToArray();

            double[] next = GAHelper.NewGeneration(parameters, values);

            Assert.Equal(64, next.Length);
            // Each pair holds two equal parents, or two parents crossed into complements.
            var pairs = Enumerable.Range(0, 32).Select(p => (a: Bits(next[2 * p]), b: Bits(next[2 * p + 1]))).ToArray();
            // Equal parents stay equal whatever the locus, and zero crossed with ones gives
            // complements, so each pair's XOR is either 0 or all ones.
            Assert.All(pairs, p => Assert.Contains(p.a ^ p.b, new[] { 0UL, ulong.MaxValue }));
            // At least one pair must come from distinct parents crossed at an inner locus, leaving
            // neither child all zero.
            Assert.Contains(pairs, p => p.a == ~p.b && p.a != 0 && p.b != 0);
        }

        [Fact]
        public void MutationFlipsBitsInPlace()
        {
            double[] specimens = new double[16];
            GAHelper.Mutation(specimens);

            // Starting from all zeros, any nonzero bit pattern shows that a flip happened in
            // place.
            Assert.Contains(specimens, x => Bits(x) != 0);
        }

        [Fact]
        public void DisplayWritesTheSixtyFourBitsSignFirst()
        {
            string output = CaptureConsole(() => { GAHelper.Display(-2.0); GAHelper.Display(1L); });

            // -2.0 has the sign bit and the top exponent bit set, so it prints "11" then 62 zeros.
            // The long 1 prints its lowest bit last.
            Assert.Equal("11" + new string('0', 62) + Environment.NewLine + new string('0', 63) + "1" + Environment.NewLine, output);
        }

        [Fact]
        public void PrintGenerationWithValuesWritesMaxAndAverage()
        {
            string output = CaptureConsole(() => GAHelper.PrintGenerationWithValues(new double[3], new[] { 1.0, 2.0, 6.0 }));

            // Values 1, 2 and 6 give a max of 6 and an average of 9/3 = 3, with two leading and
            // three trailing spaces.
            Assert.Equal("  Max: 6 Avg: 3   " + Environment.NewLine, output);
        }

        [Fact]
        public void AppendToFileAddsOneLinePerCall()
        {
            string file = Path.GetTempFileName();
            try
            {
                GAHelper.AppendToFile(file, new[] { 1, 2 });
                GAHelper.AppendToFile(file, new[] { 3 });
                // The integers of each call are joined by ';' onto a line of their own.
                Assert.Equal(new[] { "1;2", "3" }, File.ReadAllLines(file));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void ProgramRunsTwoThousandGenerations()
        {
            string output = CaptureConsole(() =>
                typeof(GAHelper).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }));

            string[] lines = output.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            // The program prints one summary line per generation, so 2000 lines means 2000
            // generations ran.
            Assert.Equal(2000, lines.Length);
            Assert.All(lines, l => Assert.Matches(@"^  Max: \S+ Avg: \S+   $", l));
        }
    }
}
