namespace ManageMyUpdateAPI
{
    /// <summary>
    /// The update settings (automatic install, critical updates only, the suite's own updates, self
    /// update): the same settings the self-heal contracts keep, under the name this component uses.
    /// </summary>
    public class UpdateConfigSettings : SelfHealAPI.SelfHealConfigSettings
    {
    }
}
