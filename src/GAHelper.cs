using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Barriers
{
    /// <summary>
    /// Static helpers for a genetic algorithm whose specimens are 64-bit doubles handled as raw bit
    /// patterns.
    /// </summary>
    public static class GAHelper
    {
        /// <summary>
        /// Specimens get doubles built from 64 random bits
        /// </summary>
        public static void FillFirstGeneration(double[] specimens)
        {
            // Random bits can form NaN or infinity, and these are kept as specimens like any other
            // value.
            Random r = new Random(Thread.CurrentThread.ManagedThreadId * (int)DateTime.Now.Ticks);
            for (int i = 0; i < specimens.Length; i++)
            {
                byte[] spec = new byte[8];
                r.NextBytes(spec);
                specimens[i] = BitConverter.ToDouble(spec);
            }

        }

        /// <summary>
        /// Calculates crossover of bytes on a random locus
        /// </summary>
        /// <param name="D1">reference to first value</param>
        /// <param name="D2">reference to second value</param>
        public static void CrossBytes(ref double D1, ref double D2)
        {
            Random r = Random.Shared;
            // Random.Next excludes its upper bound, so the locus drawn here is 1 to 62.
            CrossBytes(ref D1, ref D2, r.Next(1, 63));
        }
        
        /// <summary>
        /// Calculates crossover of bytes on a speciffic locus
        /// </summary>
        /// <param name="D1">reference to first value</param>
        /// <param name="D2">reference to second value</param>
        /// <param name="locus">number of bits to cross over between 1-63</param>
        public static void CrossBytes(ref double D1, ref double D2, int locus)
        {
            // A locus of 0 or 64 would leave both values unchanged, and a shift by 64 wraps to a
            // shift by 0 in C#.
            if (locus > 63 || locus < 1)
                throw new ArgumentOutOfRangeException("Locus should be betwean 1 and 63");

            byte[] bytes1 = BitConverter.GetBytes(D1);
            byte[] bytes2 = BitConverter.GetBytes(D2);

            ulong B1 = BitConverter.ToUInt64(bytes1);
            ulong B2 = BitConverter.ToUInt64(bytes2);

            // Low locus bits set, for example locus 3 gives 0b111, so D1 keeps its low 3 bits and
            // takes the rest from D2.
            ulong mask1 = (1UL << locus) - 1;
            ulong mask2 = mask1 ^ 0xFFFFFFFFFFFFFFFF;

            // The & operator binds tighter than |, so each result joins the low part of one parent
            // with the high part of the other.
            D1 = BitConverter.ToDouble(BitConverter.GetBytes(B1 & mask1 | B2 & mask2), 0);
            D2 = BitConverter.ToDouble(BitConverter.GetBytes((B1 & mask2 | B2 & mask1)), 0);
        }

        /// <summary>
        /// Evaluation of function
        /// </summary>
        public static double Evaluate(double x)
        {
            // Zero is mapped to 0 to avoid dividing by zero; NaN input still yields NaN.
            if (x != 0.0)
                return 1000.0 * Math.Sin(Math.Pow(x, 2.0)) / x;
            else return (0.0);
        }
        

        /// <summary>
        /// Evaluation of all specimens
        /// </summary>
        public static double[] EvaluateValues(double[] values)
        {
            List<double> ret = new List<double>();
            values.ToList().ForEach(v => ret.Add(Evaluate(v)));
            return ret.ToArray();
        }

        /// <summary>
        /// Linear Ranking Selection
        /// </summary>
        /// <param name="parameters">specimens values</param>
        /// <param name="values">function values</param>
        public static double GetRandomSpecimen(double[] parameters, double[] values)
        {

            List<Tuple<double, double>> pv = new List<Tuple<double, double>>(parameters.Length);

            for (int i = 0; i < parameters.Length; i++)
            {
                pv.Add(new Tuple<double,double>(parameters[i], values[i]));
            }

            // Ascending order puts the lowest score first, so later positions carry more weight.
            var sorted = pv.OrderBy(t => t.Item2);
            // Triangular number n(n+1)/2, which is 136 for 16 specimens.
            double max = (((values.Length + 1) * values.Length) / 2);
            Random r = Random.Shared;
            var randomNumber = r.Next(0, (int)max);
            // Inverts the triangular number, so position k is chosen for k+1 of the draws. For
            // example, draw 0 gives 0, and draws 1 and 2 give 1.
            int x = (int)((Math.Sqrt(randomNumber * 8 + 1) + 1) / 2) - 1;
            // NaN scores come first in OrderBy, so they land in the least likely positions.
            return sorted.ElementAt(x).Item1;
        }

        /// <summary>
        /// Calculating new generation
        /// </summary>
        /// <param name="parameters">specimen values</param>
        /// <param name="values">function evaluation values</param>
        public static double[] NewGeneration(double[] parameters, double[] values)
        {
            double[] newgeneration = new double[parameters.Length];
            // Fills slots in pairs, so the array length must be even or index i+1 runs out of
            // range.
            for (int i = 0; i < parameters.Length; i += 2)
            {
                double x1 = GetRandomSpecimen(parameters, values);
                double x2 = GetRandomSpecimen(parameters, values);  
                CrossBytes(ref x1, ref x2);
                newgeneration[i] = x1;
                newgeneration[i + 1] = x2;

            }
            
            return newgeneration;
                    
                    
                    
                    
        }

        /// <summary>
        /// For each specimen, flips three random bits of a randomly chosen specimen
        /// </summary>
        public static void Mutation(double[] spec)
        {
            // The loop runs once per specimen, but each pass mutates a randomly picked index. One
            // specimen may change several times while others stay unchanged.
            Random r = Random.Shared;
            foreach (double x in spec)
            {
                // The three bits may coincide, and flipping the same bit twice cancels it out.
                ulong xor1 = 1UL << r.Next(0, 64);
                ulong xor2 = 1UL << r.Next(0, 64);
                ulong xor3 = 1UL << r.Next(0, 64);
                
                int i = r.Next(0, spec.Length);
                ulong longValue = BitConverter.ToUInt64(BitConverter.GetBytes(spec[i]));
                longValue = longValue ^ xor1;
                longValue = longValue ^ xor2;
                longValue = longValue ^ xor3;
                spec[i] = BitConverter.ToDouble(BitConverter.GetBytes(longValue));
            }
        }

        /// <summary>
        /// Displaying 64 bits of specimen number
        /// </summary>
        /// <param name="x">specimen number</param>
        public static void Display(Int64 x)
        {
            Console.WriteLine(Convert.ToString(x, 2).PadLeft(64, '0'));
        }

        /// <summary>
        /// Displaying 64 bits of specimen number
        /// </summary>
        /// <param name="x">specimen number</param>
        public static void Display (double x)
        {
            // The cast reinterprets the bits without changing them, so the sign bit shows as the
            // first digit.
            Display((Int64)BitConverter.ToUInt64(BitConverter.GetBytes(x)));
        }

        public static void PrintGenerationWithValues(double[] specimens, double[] values)
        {
            Console.WriteLine($"  Max: {values.Max()} Avg: {values.Average()}   ");
        }

		
		/// <summary>
		/// Appending list of all specimens values to file
		/// </summary>
		/// <param name="filename">name of file</param>
		/// <param name="values">all specimens</param>
        public static void AppendToFile<T>(string filename, T[] values)
        {
            // All values go on one line separated by semicolons, and each call adds a new line.
            File.AppendAllLines(filename, new string[] { new StringBuilder().AppendJoin(';', values).ToString() });
        }
    }
}
