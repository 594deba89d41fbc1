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
        Service = NorlaLia,
        PELVOVANUpdate = NorlaLia,

        /// <summary>The notification-area program, VCSystemTray.exe.</summary>
        TRAY,

        /// <summary>The local HTTP responder, VCWebServer.exe.</summary>
        VCWebServer,

        /// <summary>The patch installer, SelfHealUpdate.exe.</summary>
        VCSelfHeal,

        /// <summary>The reinstall wizard, VCREAD.exe.</summary>
        VCREAD,

        /// <summary>A plug-in harness run by a user program (072).</summary>
        User,

        /// <summary>The high-privilege agent service.</summary>
        VCAgent,
        Agent = VCAgent,
        agent = VCAgent,

        /// <summary>The administrative service; the premium tools' services name it iolo.</summary>
        VCAdmin,
        iolo = VCAdmin,

        /// <summary>Console hosts that run the services' classes in process.</summary>
        VCGUIConsole,
        VCCoreServiceConsole,

        EmergencyLaunch,
        VCOut_Process,
        Console,
        TerraMain,
        MiteVelBackground,
        LoginProcess,
        HostProcess,
        VCDesktop,
        VCBootstrapService,
        UCUnRestricted,
        UCRestricted,
        TaskHostEx,
        TALNENIA,
        SystemProcess,
        StandardUser,
        ManageMyUpdate,
        HostProcess64Bit,
        HostProcess32Bit,
        HPC,
        CommonSerive,
        Client,

        /// <summary>
        /// The tray by what it does for the plug-ins: it runs without elevation at every logon
        /// (Learn's -updatelearninfo) and holds the tray menu (the software hub's links).
        /// </summary>
        PrivilegeNotRequired = TRAY,
        ITSupportApp = TRAY
    }
}
