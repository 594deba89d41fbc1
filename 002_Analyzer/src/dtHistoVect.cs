/*
 * A one-axis histogram: Vector holds per-bucket totals and Bottoms holds its edges. Sum and
 * Average can weight bucket b by ((b + 1)/n)^Attenuate, so higher buckets count more, and the
 * exponent (1, 2 or 3 for the Lin/Sq/Cube constants) sets how steeply. Mode returns the largest
 * bucket total.
 */
using System;
using System.Linq;

namespace Analyzer
{
    class dtHistoVect
    {
        internal const double NoAttenuate = 0.0;
        internal const double YesAttenuate = 1.0;
        internal const double LinAttenuate = 1.0;
        internal const double SqAttenuate = 2.0;
        internal const double CubeAttenuate = 3.0;

        internal int nbuckets;
        internal double[] Vector;
        internal double[] Bottoms;

        internal dtHistoVect()
        {
            nbuckets = 20;
            Vector = new double[nbuckets];
            Bottoms = new double[nbuckets+1];
        }

        internal dtHistoVect(int __nbuckets)
        {
            nbuckets = __nbuckets;
            Vector = new double[nbuckets];
            // Edges are sized for __nbuckets buckets, one more edge than buckets.
            Bottoms = new double[nbuckets+1];
            
        }

        /// <summary>
        /// Example with 20 buckets and Attenuate 2.0: bucket 9 is weighted (10/20)² = 0.25, and
        /// bucket 19 counts fully.
        /// </summary>
        internal double Sum(double Attenuate)
        {
            double sum = 0;

            int nbuckets = Vector.Length;
            for (int bucket = 0; bucket < nbuckets; bucket++)
            {
               if (Attenuate != NoAttenuate)
                {
                    sum += (Math.Pow((1.0 + bucket), Attenuate) / Math.Pow(nbuckets, Attenuate)) * Vector[bucket];
                }
                else
                {
                   sum += Vector[bucket];
                }
            }
            return sum;
        }

        /// <summary>
        /// Each bucket contributes its total times its midpoint. The divisor is the unweighted
        /// sample total, and with every bucket empty 0.0/0.0 yields NaN.
        /// </summary>
        internal double Average(double Attenuate)
        {
            // This routine gives you better results than Sum/(nbuckets)
            double sum = 0.0;
            double nsamples = 0.0;
            double siginject;

            int nbuckets = Vector.Length;
            for (int bucket = 0; bucket < nbuckets; bucket++)
            {
                nsamples = nsamples + Vector[bucket];
                // Needs Bottoms[bucket + 1], so Bottoms holds one more edge than Vector has buckets.
                double bucketmean = (Bottoms[bucket] + Bottoms[bucket + 1]) / 2.0;
                siginject = Vector[bucket] * bucketmean;
                if (Attenuate != NoAttenuate)
                {
                    sum += (Math.Pow((1.0 + bucket), Attenuate) / Math.Pow(nbuckets, Attenuate))
                        * siginject;
                }
                else
                {
                    sum += siginject;
                }
            }
            return sum / nsamples;
        }

        /// <summary>
        /// Returns the largest bucket total, not its index. Because it starts from 0.0, an
        /// all-negative vector gives 0.
        /// </summary>
        internal double Mode()
        {
            double mode = 0.0;

            int nbuckets = Vector.Length;
            for (int bucket = 0; bucket < nbuckets; bucket++)
            {
                mode = Math.Max(mode, Vector[bucket]);
            }
            return mode;
        }
    }
}
