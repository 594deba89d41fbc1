namespace MiteVelToolkit.App
{
    /// <summary>
    /// The process a part runs in. Each program's bootstrapper sets AppCore.HostProcess; plug-ins
    /// compare it to decide what to open or start. The parts name the same process in several ways,
    /// so those names are aliases of one value.
    /// </summary>
    public enum VCHostProcess
    {
        None = 0,

        /// <summary>
        /// The shell, NorlaLia.exe, where the plug-ins' screens run. The update plug-in names it as
        /// the process that checks the suite's own update and hosts the update status and event
        /// services for its update page (Service, PELVOVANUpdate): the shell's pages ask it, and
        /// the notices' actions start NorlaLia.exe with their switches.
        /// </summary>
        NorlaLia,
        MiteVel = NorlaLia,
        Main = NorlaLia,
        VCUI = NorlaLia,
        Ui = NorlaLia,
        ApplicationShell = NorlaLia,
        VCApp = NorlaLia,
        /// <summary>The advanced tools' BL opens the drive test's finish service here.</summary>
        SystemProcess = NorlaLia,

        /// <summary>Manage My Update's status and event services and its self-update run in the shell.</summary>
        Service = NorlaLia,
        PELVOVANUpdate = NorlaLia,
        /// <summary>
        /// The advanced tools' BL shows and removes its recovery-disc notice here on -create_disc and
        /// -uninstall; 001's copy of the same module names this process Service.
        /// </summary>
        LoginProcess = NorlaLia,
        /// <summary>
        /// The script plug-in sends a fix's completion here (FixActionScriptExecutionCompleted): the
        /// Solution Center's page that waits for it runs in the shell.
        /// </summary>
        Client = NorlaLia,

        /// <summary>
        /// The notification-area program, VCSystemTray.exe. The notification plug-in names it as
        /// the process that shows the toasts (VCOut_Process) and hosts their service
        /// (VCBootstrapService).
        /// </summary>
        TRAY,
        VCOut_Process = TRAY,
        VCBootstrapService = TRAY,
        /// <summary>The About dialog opens here (the tray menu's About), and the battery timer's -battinfocollect is handled here.</summary>
        Console = TRAY,
        UCUnRestricted = TRAY,

        /// <summary>The local HTTP responder, VCWebServer.exe.</summary>
        VCWebServer,

        /// <summary>The patch installer, SelfHealUpdate.exe.</summary>
        VCSelfHeal,

        /// <summary>The reinstall wizard, VCREAD.exe.</summary>
        VCREAD,

        /// <summary>A plug-in harness run by a user program (SolutionUpdaterUtility).</summary>
        User,

        /// <summary>The high-privilege agent service.</summary>
        VCAgent,
        Agent = VCAgent,
        agent = VCAgent,
        /// <summary>The advanced tools' BL opens the agent's tools service here.</summary>
        HostProcess32Bit = VCAgent,
        /// <summary>
        /// The common plug-in opens the high-privilege helper's service here: its facade starts the
        /// agent (OpenVCAgentServic) and calls it there.
        /// </summary>
        HPC = VCAgent,

        /// <summary>The administrative service; the premium tools' services name it iolo.</summary>
        VCAdmin,
        iolo = VCAdmin,
        /// <summary>The advanced tools' BL opens the launch and drive-test services here.</summary>
        HostProcess64Bit = VCAdmin,
        /// <summary>
        /// The common plug-in opens the licence facade's service here: its proxies start the
        /// administrative service (OpenVCAdminServic) and call it there.
        /// </summary>
        TALNENIA = VCAdmin,

        /// <summary>Console hosts that run the services' classes in process.</summary>
        VCGUIConsole,
        VCCoreServiceConsole,

        EmergencyLaunch,
        TerraMain,
        MiteVelBackground,
        HostProcess,
        VCDesktop,
        UCRestricted,
        TaskHostEx,
        StandardUser,
        ManageMyUpdate,
        CommonSerive,

        /// <summary>
        /// The tray by what it does for the plug-ins: it runs without elevation at every logon
        /// (Learn's -updatelearninfo) and holds the tray menu (the software hub's links).
        /// </summary>
        PrivilegeNotRequired = TRAY,
        ITSupportApp = TRAY
    }
}
