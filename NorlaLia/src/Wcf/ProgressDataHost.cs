/*
 * Pairs ProgressData with its contract for the base host and adds no behaviour of its own.
 */
using MiteVelToolkit.WcfHelper;
using MiteVelToolkit.ProgressBar;

namespace NorlaLia.Wcf
{
    public class ProgressDataHost : AbstractWcfHost<ProgressData,
                                                    IProgressDataContract>
    {
        public ProgressDataHost() : base() {}
    }

}
