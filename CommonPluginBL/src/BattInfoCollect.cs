/*
 * Coordinates battery-information collection between a timer trigger and an assist-button trigger
 * through one shared flag. Each call forwards a command string to the battery module of a new
 * HighPrivilegeCommonFunc.
 */
using CommonPluginBL.WCF;
namespace CommonPluginBL
{
    public class BattInfoCollect
    {
        bool isCollectforAssistBtn = false;

        #region for quick check battery information from timer
        public void CollectBattInfoforTimer()
        {
            HighPrivilegeCommonFunc hpcFunc = new HighPrivilegeCommonFunc();
            if (isCollectforAssistBtn)
            {
                // A timer run right after an assist collection is skipped once and clears the
                // flag, so the two triggers do not both collect.
                isCollectforAssistBtn = false;
                return;
            }
            hpcFunc.BatteryModule("CollectBattInfo");
        }
        #endregion

        #region for quick check battery information after F-Btn
        public void CollectBattInfoforAssistBtn()
        {
            HighPrivilegeCommonFunc hpcFunc = new HighPrivilegeCommonFunc();
            if (isCollectforAssistBtn)
            {
                // A repeated press while the flag is still set deletes the last collection and
                // leaves the flag set.
                hpcFunc.BatteryModule("DeleteLastCollect");
                return;
            }
            hpcFunc.BatteryModule("CollectBattInfo");
            isCollectforAssistBtn = true;
        }
        #endregion
    }
}
