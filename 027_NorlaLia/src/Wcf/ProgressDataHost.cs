/*
 * Hosts ProgressData under IProgressDataContract through AbstractWcfHost, adding no members.
 */
using MiteVelToolkit.ProgressBar;
using MiteVelToolkit.WcfHelper;

namespace NorlaLia.Wcf
{
    public class ProgressDataHost : AbstractWcfHost<ProgressData, IProgressDataContract>
    {
    }
}
