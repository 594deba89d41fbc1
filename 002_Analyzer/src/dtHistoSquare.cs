/*
 * Holds a two-axis histogram as a square of cell totals and reduces it to a vector along
 * anti-diagonals, the same way dtHistoCube.ProjectDiagIJ does for the first slice of a cube.
 */
using System;

namespace Analyzer
{
    class dtHistoSquare
    {
        internal const double NoAttenuate = 0.0;
        internal const double YesAttenuate = 1.0;

        internal int nbuckets;
        internal double[,] Square;

        internal dtHistoSquare()
        {
            nbuckets=20;
            Square = new double[nbuckets, nbuckets];
        }

        internal dtHistoSquare(int __nbuckets)
        {
            nbuckets = __nbuckets;
            Square = new double[nbuckets, nbuckets];
        }

        /// <summary>
        /// Counts the 39 values of i + j for i and j in 0..19. It reads dtHistoCube.nbuckets rather
        /// than this instance's nbuckets, so the output length stays 39 for any square size.
        /// </summary>
        internal static int diagbuckets()
        {
            // result is 39 for nbuckets = 20
            int result = 2 * dtHistoCube.nbuckets - 1;
            return result;
        }
        /// <summary>
        /// Output bucket a sums the cells (i, a - i) that lie inside the square. Distance is
        /// measured from ((a+1)/2, (a+1)/2), and any nonzero Attenuate weights a cell by
        /// Attenuate/(1 + dist), unlike the cube version, which requires exactly YesAttenuate.
        /// </summary>
        internal dtHistoVect ProjectIJ(double Attenuate)
        {
            dtHistoVect HistoOut = new dtHistoVect(diagbuckets());
            double xpos = 0;
            double ypos = 0;
            double dist;

            for (int avector = 0; avector < HistoOut.nbuckets; avector++)
            {
                HistoOut.Vector[avector] = 0;
                xpos = xpos + 0.5;
                ypos = ypos + 0.5;
                for (int outi = 0; outi < avector + 1; outi++)
                {
                    int outj = avector - outi;
                    if ((outi >= nbuckets) || (outj >= nbuckets))
                    {
                        continue;
                    }
                    dist = Math.Sqrt(Math.Pow((outi - xpos), 2) + Math.Pow((outj - ypos), 2));
                    if (Attenuate != NoAttenuate)
                    {
                        HistoOut.Vector[avector] +=
                            Attenuate / (1 + dist) * Square[outi, outj];
                    }
                    else
                    {
                        HistoOut.Vector[avector] += Square[outi, outj];
                    }
                }
            }
            return HistoOut;
        }
    }
}
