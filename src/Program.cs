using System;

namespace Barriers
{
    /// <summary>
    /// Drives the genetic algorithm loop for a fixed number of generations.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Specimens list
        /// </summary>
        static double[] specimens = new double[howmanyspecimens]; 
		
		/// <summary>
        /// Specimens result list
        /// </summary>
        static double[] evaluetedValues = new double[howmanyspecimens]; 
        
		/// <summary>
        /// Size of single generation
        /// </summary>
        const int howmanyspecimens = 16;
        
		/// <summary>
        /// How many simulations to perform
        /// </summary>
        const int howmanyiterations = 2000; 

        /// <summary>
        /// The console width is set only on Windows, the one platform whose console supports it.
        /// Each generation is scored and printed before breeding, so the mutations from the final
        /// pass are never scored or printed.
        /// </summary>
        static void Main(string[] args)
        {
            // Set console window size
            if (OperatingSystem.IsWindows())
                Console.WindowWidth = 150;

            // Fill first generation
            GAHelper.FillFirstGeneration(specimens);

            // Run number of iterations
            for (int i = 0; i < howmanyiterations; i++)
            {
                // Evaluate generation values
                evaluetedValues = GAHelper.EvaluateValues(specimens);

                // Display console values
                GAHelper.PrintGenerationWithValues(specimens, evaluetedValues);

                // Calculate next generation
                specimens = GAHelper.NewGeneration(specimens, evaluetedValues);

                // Calculate mutations
                GAHelper.Mutation(specimens); 
            }
        }
    }
}
