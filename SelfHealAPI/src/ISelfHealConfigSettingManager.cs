/*
 * Reads and saves self-heal settings; the restore and cancel calls return a settings object.
 */
namespace SelfHealAPI
{
    public interface ISelfHealConfigSettingManager
    {
        SelfHealConfigSettings GetConfigSetting();

        void SaveConfigSetting(SelfHealConfigSettings configSettings);

        SelfHealConfigSettings RestoreConfigSetting();

        SelfHealConfigSettings Cancel();
    }
}
