/*
 * Keeps a local SQLite store of software release records and reads it back as lists and single
 * items. Seven tables hold the data: one row per release with forty columns, category links per
 * software id, localized category names with one column per language, localized name and summary
 * per release and language, learn file paths per language, a version header, and an update
 * recorder keyed by software id. All SQL text sits in constants with named placeholders, and every
 * read or write goes through SQLiteHelper with parameters named after the column constants.
 * CreateAllTables runs first, and ValidDatabase checks that exactly seven tables exist. Most
 * public members hold one static lock and swallow failures, returning an empty object, an empty
 * string, false or a partial list.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// Generate database with sepcified SQLite command
    /// </summary>
    public class SoftwareInformationFactory
    {
        #region VersionInformationRelevant
        /// <summary>
        /// The version of smdf
        /// </summary>
        private const string SMDFFORMATVERSION = "SMDFFormatVersion";

        /// <summary>
        /// The release time of the components
        /// </summary>
        private const string TIMESTAMP = "Timestamp";

        /// <summary>
        /// The series of the components
        /// </summary>
        private const string SERIES = "Series";

        /// <summary>
        /// The region and language which is used to make the smdf
        /// </summary>
        private const string LANGREGION = "LangRegion";

        /// <summary>
        /// The ID of components
        /// </summary>
        private const string SMSNAPSHOTID = "SMSnapshotId";

        /// <summary>
        /// The organization of engineering
        /// </summary>
        private const string ENGINEERINGORGANIZATION = "EngineeringOrganization";
        #endregion VersionInformationRelevant

        #region SoftwareInfomationTable Name
        /// <summary>
        /// The software ID of components
        /// </summary>
        private const string SMID = "SMID";

        /// <summary>
        /// The install file name
        /// </summary>
        private const string FILENAME = "FileName";

        /// <summary>
        /// The Installed size of components
        /// </summary>
        private const string INSTALLEDSIZE = "InstalledSize";

        /// <summary>
        /// The path to application 
        /// </summary>
        private const string PATHTOAPPLICATION = "PathtoApplication";

        /// <summary>
        /// If the file can be uninstalled
        /// </summary>
        private const string UNINSTALLABLE = "Uninstallable";

        /// <summary>
        /// The command of uninstalling the file
        /// </summary>
        private const string UNINSTALLCOMMAND = "UninstallCommand";

        /// <summary>
        /// The reboot shutdown type of uninstalling the file
        /// </summary>
        private const string UNINSTALLREBOOTSHUTDOWN = "UninstallRebootShutdown";

        /// <summary>
        /// The path to help file 
        /// </summary>
        private const string PATHTOHELPFILE = "PathToHelpFile";

        /// <summary>
        /// The ID of component
        /// </summary>
        private const string RELEASEID = "ReleaseId";

        /// <summary>
        /// The original ID of component
        /// </summary>
        private const string ORIGINALRELEASEID = "OriginalReleaseId";

        /// <summary>
        /// When install this file, the versioncheckafterinstallatio the file
        /// </summary>
        private const string VERSIONCHECKAFTERINSTALLATION = "VersionCheckAfterInstallation";

        /// <summary>
        /// The total size of installing the components
        /// </summary>
        private const string TOTALSIZE = "TotalSize";

        /// <summary>
        /// The registry path and value of checking whether file is installed
        /// </summary>
        private const string VERIFICATIONPATH = "VerificationPath";

        /// <summary>
        /// When install this file, set to ShutdownRequired
        /// </summary>
        private const string REBOOTSETTING = "RebootSetting";

        /// <summary>
        /// The company name of making the file
        /// </summary>
        private const string VENDOR = "Vendor";

        /// <summary>
        /// If this file is recoverable
        /// </summary>
        private const string RECOVERABLE = "Recoverable";

        /// <summary>
        /// The setup file to install or uninstall the file
        /// </summary>
        private const string SETUPFILE = "SetupFile";

        /// <summary>
        /// The install command
        /// </summary>
        private const string COMMANDLINEARGUMENTS = "CommandLineArguments";

        /// <summary>
        /// Specify if the component should be installed on release of PELVOVAN
        /// </summary>
        private const string BASEPLUS = "BasePlus";

        /// <summary>
        /// What is the type of installer
        /// </summary>
        private const string INSTALLERTYPE = "InstallerType";

        /// <summary>
        /// The order of installing
        /// </summary>
        private const string INSTALLORDERINDEX = "InstallOrderIndex";

        /// <summary>
        /// Which module this file  for 
        /// </summary>
        private const string MODULETYPE = "ModuleType";

        /// <summary>
        /// Which OS this file can support
        /// </summary>
        private const string OS = "OS";

        /// <summary>
        /// The part ID of component
        /// </summary>
        private const string PARTID = "PartId";

        /// <summary>
        /// The type of part
        /// </summary>
        private const string PARTTYPE = "PartType";

        /// <summary>
        /// The path of downloading this component
        /// </summary>
        private const string PATHTORELEASE = "PathToRelease";

        /// <summary>
        /// If the file is a temporary file with AD
        /// </summary>
        private const string TEMPORARY = "Temporary";

        /// <summary>
        /// The name of file
        /// </summary>
        private const string NAME = "Name";

        /// <summary>
        /// The summary of file
        /// </summary>
        private const string SUMMARY = "Summary";

        /// <summary>
        /// The icon of file
        /// </summary>
        private const string ICON = "Icon";

        /// <summary>
        /// The path of icon
        /// </summary>
        private const string ICONPATH = "IconPath";

        /// <summary>
        /// the type of ModularizeSoftware
        /// </summary>
        private const string TYPE = "Type";

        /// <summary>
        /// the version of ModularizeSoftware
        /// </summary>
        private const string VERSION = "Version";

        /// <summary>
        /// Whether flagged ModularizeSoftware will show
        /// </summary>
        private const string READFLAG = "READFlag";

        /// <summary>
        /// Whether the ModularizeSoftware has flagged to update
        /// </summary>
        private const string UPDATEFLAG = "UpdateFlag";

        /// <summary>
        /// the update version of ModularizeSoftware
        /// </summary>
        private const string UPDATEVERSION = "UpdateVersion";

        /// <summary>
        /// the orignal version of ModularizeSoftware
        /// </summary>
        private const string ORIGINALVERSION = "OriginalVersion";

        /// <summary>
        /// the new version of ModularizeSoftware
        /// </summary>
        private const string NEWVERSION = "NewVersion";

        /// <summary>
        /// Whether the ModularizeSoftware is installed
        /// </summary>
        private const string ISINSTALLED = "IsInstalled";

        /// <summary>
        /// Whether the ModularizeSoftware can be installed
        /// </summary>
        private const string INSTALLON = "InstallOn";

        /// <summary>
        /// Whether the ModularizeSoftware can be updated
        /// </summary>
        private const string HASUPDATE = "HasUpdate";

        /// <summary>
        /// Whether can show update
        /// </summary>
        private const string SHOWUPDATE = "ShowUpdate";

        /// <summary>
        /// Whether can show install
        /// </summary>
        private const string SHOWINSTALL = "ShowInstall";

        /// <summary>
        /// Whether can show restore
        /// </summary>
        private const string SHOWRESTORE = "ShowRestore";

        /// <summary>
        /// Whethe can show uninstall
        /// </summary>
        private const string SHOWUNINSTALL = "ShowUninstall";

        /// <summary>
        /// Whether can show open
        /// </summary>
        private const string SHOWOPEN = "ShowOpen";

        /// <summary>
        /// Whether can show learn more
        /// </summary>
        private const string SHOWLEARNMORE = "ShowLearnMore";

        /// <summary>
        /// Whether has learn
        /// </summary>
        private const string HASLEARN = "HasLearn";

        /// <summary>
        /// The path of longdescription file
        /// </summary>
        private const string PATHLONGDESCRIPTION = "PathLongDescription";

        /// <summary>
        /// The path of background image 
        /// </summary>
        private const string PATHBACKGROUNDIMAGE = "PathBackgroundImage";

        /// <summary>
        /// The path of movie file
        /// </summary>
        private const string PATHMOVIE = "PathMovie";

        /// <summary>
        /// The path of learn xml files
        /// </summary>
        private const string PATHLEARNXML = "PathLearnXML";

        /// <summary>
        /// The path of category of learn centre
        /// </summary>
        private const string LEARNCATEGORY = "LearnCategory";

        /// <summary>
        /// The custom label of software
        /// </summary>
        private const string CUSTOMERLABEL = "CustomerLabel";

        /// <summary>
        /// Whether this software need to reboot after installation or uninstallation is finished
        /// </summary>
        private const string REBOOT = "Reboot";

        /// <summary>
        /// Whether hide this item when app list is activating
        /// </summary>
        private const string HIDEFORMANAGELIST = "HideForManageList";

        /// <summary>
        /// The software release type
        /// </summary>
        private const string RELEASETYPE = "ReleaseType";
        #endregion SoftwareInfomationTable Name

        #region SoftwareCategoryTable Name
        /// <summary>
        /// The ID of sustaining engineering
        /// </summary>
        private const string CATEGORYID = "CategoryID";

        /// <summary>
        /// The name of sustaining engineering
        /// </summary>
        private const string CATEGORYNAME = "CategoryName";

        /// <summary>
        /// The id of main engineer
        /// </summary>
        private const string MAINCATEGORYID = "MainCategoryID";
        #endregion SoftwareCategoryTable Name

        #region SoftwareGuidTable Name
        /// <summary>
        /// The guid of software x86
        /// </summary>
        private const string GUIDX86 = "GUIDx86";

        /// <summary>
        /// The guid of software x64
        /// </summary>
        private const string GUIDX64 = "GUIDx64";
        #endregion

        #region SoftLocalizationTable Name
        /// <summary>
        /// cns_CN
        /// </summary>
        private const string CNS_CN = "cns_CN";

        /// <summary>
        /// cnt_TW
        /// </summary>
        private const string CNT_TW = "cnt_TW";

        /// <summary>
        /// en_int
        /// </summary>
        private const string EN_INT = "en_int";

        /// <summary>
        /// fr_int
        /// </summary>
        private const string FR_INT = "fr_int";

        /// <summary>
        /// ja_JP
        /// </summary>
        private const string JA_JP = "ja_JP";

        /// <summary>
        /// ko_KR
        /// </summary>
        private const string KO_KR = "ko_KR";

        /// <summary>
        /// de_DE
        /// </summary>
        private const string DE_DE = "de_DE";

        /// <summary>
        /// en_GB
        /// </summary>
        private const string EN_GB = "en_GB";

        /// <summary>
        /// es_ES
        /// </summary>
        private const string ES_ES = "es_ES";

        /// <summary>
        /// fr_FR
        /// </summary>
        private const string FR_FR = "fr_FR";

        /// <summary>
        /// it_IT
        /// </summary>
        private const string IT_IT = "it_IT";

        /// <summary>
        /// nl_NL
        /// </summary>
        private const string NL_NL = "nl_NL";

        /// <summary>
        /// ru_RU
        /// </summary>
        private const string RU_RU = "ru_RU";

        /// <summary>
        /// en_CA
        /// </summary>
        private const string EN_CA = "en_CA";

        /// <summary>
        /// en_US
        /// </summary>
        private const string EN_US = "en_US";

        /// <summary>
        /// es_lat
        /// </summary>
        private const string ES_LAT = "es_lat";

        /// <summary>
        /// fr_CA
        /// </summary>
        private const string FR_CA = "fr_CA";

        /// <summary>
        /// pt_BR
        /// </summary>
        private const string PT_BR = "pt_BR";

        /// <summary>
        /// cs 
        /// </summary>
        private const string CS = "cs";

        /// <summary>
        /// el
        /// </summary>
        private const string EL = "el";

        /// <summary>
        /// hu
        /// </summary>
        private const string HU = "hu";

        /// <summary>
        /// pl
        /// </summary>
        private const string PL = "pl";

        /// <summary>
        /// sk
        /// </summary>
        private const string SK = "sk";

        /// <summary>
        /// th
        /// </summary>
        private const string TH = "th";

        /// <summary>
        /// bg
        /// </summary>
        private const string BG = "bg";

        /// <summary>
        /// ro
        /// </summary>
        private const string RO = "ro";

        /// <summary>
        /// tr
        /// </summary>
        private const string TR = "tr";

        /// <summary>
        /// AP
        /// </summary>
        private const string AP = "AP";

        /// <summary>
        /// JP
        /// </summary>
        private const string JP = "JP";

        /// <summary>
        /// CN
        /// </summary>
        private const string CN = "CN";

        /// <summary>
        /// EU
        /// </summary>
        private const string EU = "EU";

        /// <summary>
        /// US
        /// </summary>
        private const string US = "US";

        /// <summary>
        /// The name of Language column
        /// </summary>
        private const string LANGUAGE = "Language";
        #endregion SoftLocalizationTable Name

        #region SoftwareLearnFiles
        /// <summary>
        /// the path of learn.xml
        /// </summary>
        private const string PAHTLEARNXML = "PathLearnXML";

        /// <summary>
        /// the path of content.htm
        /// </summary>
        private const string PATHCONTENT = "PathContent";

        /// <summary>
        /// the path of backgroud.jpg
        /// </summary>
        private const string PATHBACKGROUND = "PathBackground";

        /// <summary>
        /// the path of movie.*
        /// </summary>
        private const string PAHTMOVIE = "PathMoive";
        #endregion

        #region Create Table SQL
        /// <summary>
        /// Field of SQLCAREATTABLESOFTWAREINFO
        /// </summary>
        private const string SQLCAREATTABLESOFTWAREINFO = @"CREATE TABLE SoftwareInformationTable(SMID varchar(127) NOT NULL, ReleaseId varchar(255) PRIMARY KEY NOT NULL, OriginalReleaseId varchar(255), InstalledSize varchar(127), PathtoApplication varchar(255), Uninstallable boolean,
                    UninstallCommand varchar(255), UninstallRebootShutdown varchar(127), VersionCheckAfterInstallation varchar(255), TotalSize varchar(127), VerificationPath varchar(255), RebootSetting varchar(127), Vendor varchar(255), Recoverable boolean, SetupFile varchar(255), CommandLineArguments varchar(255), BasePlus boolean, InstallerType varchar(127),
                    InstallOrderIndex varchar(127), ModuleType varchar(127) NOT NULL, OS varchar(255), PartId varchar(127), PartType varchar(127), PathToRelease varchar(255), Temporary boolean,
                    Icon varchar(255), Type varchar(127), Version varchar(127), READFlag boolean, UpdateFlag boolean, UpdateVersion varchar(127), InstallOn varchar(127), HasUpdate boolean,
                    HasLearn boolean, CustomerLabel varchar(127), Reboot boolean, HideForManageList boolean, ReleaseType varchar(127),GUIDx86 varchar(255), GUIDx64 varchar(255));";

        /// <summary>
        /// Field of SQLSOFTWARESUBTABLE
        /// </summary>
        private const string SQLSOFTWARESUBTABLE = @"CREATE TABLE SoftwareCategoryTable(SMID varchar(127), CategoryID varchar(127), MainCategoryID varchar(127));";

        /// <summary>
        /// Field of SQLCREATEXMLINFORMATIONTABLE
        /// </summary>
        private const string SQLCREATEXMLINFORMATIONTABLE = @"CREATE TABLE VersionInformationTable(SMDFFormatVersion varchar(127),Timestamp varchar(127), Series varchar(127), LangRegion varchar(127), SMSnapshotId varchar(127), EngineeringOrganization varchar(127));";

        /// <summary>
        /// Field of SQLCREATESOFTWARELOCALIZATION
        /// </summary>
        private const string SQLCREATESOFTWARELOCALIZATION = @"CREATE TABLE SoftwareLocalization(SMID varchar(127), ReleaseId varchar(127), Language varchar(127), Name varchar(500), Summary varchar(500));";

        /// <summary>
        /// Field of SQLCREATESOFTWARECATEGORYLOCALIZATION
        /// </summary>
        private const string SQLCREATESOFTWARECATEGORYLOCALIZATION = @"CREATE TABLE SoftwareCategoryLocalization(CategoryId varchar(127) PRIMARY KEY NOT NULL, cns_CN varchar(500), cnt_TW varchar(500), en_int varchar(500), fr_int varchar(500), ja_JP varchar(500), ko_KR varchar(500), de_DE varchar(500), En_GB varchar(500),
                es_ES varchar(500), fr_FR varchar(500), it_IT varchar(500), nl_NL varchar(500), ru_RU varchar(500), en_CA varchar(500), en_US varchar(500), es_lat varchar(500), fr_CA varchar(500), pt_BR varchar(500), cs varchar(500), el varchar(500), hu varchar(500), pl varchar(500),
                sk varchar(500), th varchar(500), bg varchar(500), ro varchar(500), tr varchar(500));";

        /// <summary>
        /// Field of SQLCREATELEARNFILEINFORMATION
        /// </summary>
        private const string SQLCREATELEARNFILEINFORMATION = @"CREATE TABLE SoftwareLearnFiles(SMID varchar(127), Language varchar(127), PathLearnXML varchar(500), PathContent varchar(500), PathBackground varchar(500), PathMovie varchar(500));";

        /// <summary>
        /// Field of SQLCREATEUPDATERECODER
        /// </summary>
        private const string SQLCREATEUPDATERECODER = @"CREATE TABLE XSMDFUpdateRecorder(SMID varchar(127) PRIMARY KEY NOT NULL, FileName varchar(255), IconPath varchar(255), Type varchar(127));";
        #endregion Create Table SQL

        #region Insert SQL
        /// <summary>
        /// The command of inserting data to the SoftwareInformationTable
        /// </summary>
        private const string SQLCOMMANDINSERT = @"insert into SoftwareInformationTable values(@SMID, @ReleaseId, @OriginalReleaseId, @InstalledSize, @PathtoApplication, @Uninstallable, @UninstallCommand, @UninstallRebootShutdown, @VersionCheckAfterInstallation, @TotalSize, @VerificationPath, @RebootSetting, @Vendor, @Recoverable, @SetupFile, @CommandLineArguments, @BasePlus, @InstallerType,@InstallOrderIndex, @ModuleType, @OS, @PartId, @PartType, @PathToRelease, @Temporary, @Icon, @Type, @Version, @READFlag, @UpdateFlag, @UpdateVersion, @InstallOn, @HasUpdate, @HasLearn, @CustomerLabel, @Reboot, @HideForManageList, @ReleaseType, @GUIDx86, @GUIDx64);";

        /// <summary>
        /// The command of inserting data to the SoftwareCategoryTable 
        /// </summary>
        private const string SQLCOMMANDINSERTCATEGORY = @"insert into SoftwareCategoryTable values(@SMID, @CategoryID, @MainCategoryID);";

        /// <summary>
        /// The command of inserting data to the VersionInformationTable 
        /// </summary>
        private const string SQLCOMMANDINSERTVERSION = @"insert into VersionInformationTable values(@SMDFFormatVersion, @Timestamp, @Series, @LangRegion,
                    @SMSnapshotId, @EngineeringOrganization);";

        /// <summary>
        /// The command of inserting data to the SoftwareLocalization 
        /// </summary>
        private const string SQLCOMMANDINSERTLOCALIZATION = @"insert into SoftwareLocalization values(@SMID, @ReleaseId, @Language, @Name, @Summary);";

        /// <summary>
        /// The command of inserting data to the SoftwareCategoryLocalization
        /// </summary>
        private const string SQLCOMMANDINSERTCATEGORYLOCALIZED = @"insert into SoftwareCategoryLocalization values(@CategoryId, @cns_CN, @cnt_TW, @en_int, @fr_int, @ja_JP, @ko_KR, @de_DE, @En_GB,
                @es_ES, @fr_FR, @it_IT, @nl_NL, @ru_RU, @en_CA, @en_US, @es_lat, @fr_CA, @pt_BR, @cs, @el, @hu, @pl, @sk, @th, @bg, @ro, @tr);";

        /// <summary>
        /// The commond of insert data to the SoftwareLearnFile
        /// </summary>
        private const string SQLCOMMANDINSERTLEARNINFORMATION = @"insert into SoftwareLearnFiles values(@SMID, @Language, @PathLearnXML, @PathContent, @PathBackground, @PathMovie);";

        /// <summary>
        /// The command of inserting data to the XSMDFUpdateRecorder 
        /// </summary>
        private const string SQLCOMMANDINSERTUPDATERECORDER = @"insert into XSMDFUpdateRecorder values(@SMID, @FileName, @IconPath, @Type);";
        #endregion Insert SQL

        #region Select SQL
        /// <summary>
        /// The command of selecting all the item from the SoftwareInformationTable
        /// </summary>
        private const string SQLCOMMANDSELECTALL = @"SELECT * FROM SoftwareInformationTable WHERE READFlag = @READFlag AND HideForManageList = @HideForManageList AND UpdateFlag = @UpdateFlag;";

        /// <summary>
        /// The command of selecting specified item with the keywords from SoftwareInformationTable
        /// </summary>
        private const string SQLCOMMANDSELECTONEITEM = @"SELECT * FROM SoftwareInformationTable WHERE ReleaseId = @ReleaseId;";

        /// <summary>
        /// The command of selecting specified item with the SMID from SoftwareInformationTable
        /// </summary>
        private const string SQLCOMMANDSELECTONEITEMBYSMIDANDRELEASEID = @"SELECT * FROM SoftwareInformationTable WHERE SMID = @SMID;";

        /// <summary>
        /// The command of selecting specified item with the SMID from SoftwareInformationTable
        /// </summary>
        private const string SQLCOMMANDSELECTONEITEMBYSMID = @"SELECT * FROM SoftwareInformationTable WHERE SMID = @SMID AND UpdateFlag = @UpdateFlag;";

        /// <summary>
        /// The command of selecting specified item with the SMID from SoftwareInformationTable
        /// </summary>
        private const string SQLCOMMANDSELECTONEITEMBYSMIDRELEASETYPE = @"SELECT * FROM SoftwareInformationTable WHERE SMID = @SMID AND ReleaseType = @ReleaseType;";

        /// <summary>
        /// The command of selecting specified item with the ReleaseId from SoftwareInformationTable
        /// </summary>
        private const string SQLCOMMANDSELECTONEITEMBYRELEASEID = @"SELECT * FROM SoftwareInformationTable WHERE ReleaseId = @ReleaseId;";

        /// <summary>
        /// The command of selecting specified item according to the smid fromm SoftwareCategoryTable
        /// </summary>
        private const string SQLCOMMANDSELECTFORCATEGORY = @"SELECT * FROM SoftwareCategoryTable WHERE SMID = @SMID;";

        /// <summary>
        /// The command of selecting specified item according to the smid fromm SoftwareCategoryLocalization
        /// </summary>
        private string SQLCOMMANDSELECTCATEGORYLOCALIZATION = @"SELECT {0} FROM SoftwareCategoryLocalization WHERE CategoryId = @CategoryId;";

        /// <summary>
        /// The command of selecting specified column according to the release id from SoftwareInformationTable
        /// </summary>
        private string SQLCOMMANDFORMATSELECTLOCALIZATION = @"SELECT {0} FROM SoftwareInformationTable WHERE ReleaseId = @ReleaseId;";

        /// <summary>
        /// The command of selecting specified item with readflag and updateflag is true from SoftwareInformationTable
        /// </summary>
        private const string SQLCOMMANDSELECTLEARN = @"SELECT * FROM SoftwareInformationTable  WHERE READFlag = @READFlag AND UpdateFlag = @UpdateFlag;";

        /// <summary>
        /// the file path of learn and  localization
        /// </summary>
        private const string SQLCOMMANDSELECTLOCALIZATION = @"SELECT * FROM SoftwareLocalization WHERE ReleaseId = @ReleaseId AND Language = @Language;";

        /// <summary>
        /// the file path of learn 
        /// </summary>
        private const string SQLCOMMANDSELECTLEARNFILES = @"SELECT * FROM SoftwareLearnFiles WHERE SMID = @SMID AND Language = @Language;";

        /// <summary>
        /// select all item from XSMDFUpdateRecorder
        /// </summary>
        private const string SQLCOMMANDSELECTUPDATERECODER = @"SELECT * FROM XSMDFUpdateRecorder WHERE SMID = @SMID;";

        /// <summary>
        /// select all item from XSMDFUpdateRecorder
        /// </summary>
        private const string SQLCOMMANDSELECTALLUPDATERECODER = @"SELECT * FROM XSMDFUpdateRecorder;";

        /// <summary>
        /// select oup sustaining engineering data from SoftwareLocalization
        /// </summary>
        private const string SQLCOMMANDSELECTNAMETABLEBYSMIDRELEASEID = @"SELECT * FROM SoftwareLocalization WHERE SMID = @SMID AND ReleaseId != @ReleaseId AND Language = @Language;";
        #endregion Select SQL

        #region Update SQL
        /// <summary>
        /// Update the SoftwareInformationTable
        /// </summary>
        private const string SQLCOMMANDUPDATESOFTWAREINFORMATION = @"update SoftwareInformationTable set SMID = @SMID, OriginalReleaseId = @OriginalReleaseId, InstalledSize = @InstalledSize, PathtoApplication = @PathtoApplication, Uninstallable = @Uninstallable,
                UninstallCommand = @UninstallCommand, UninstallRebootShutdown = @UninstallRebootShutdown, VersionCheckAfterInstallation = @VersionCheckAfterInstallation, TotalSize = @TotalSize,
                VerificationPath = @VerificationPath, RebootSetting = @RebootSetting, Vendor = @Vendor, Recoverable = @Recoverable, SetupFile = @SetupFile, CommandLineArguments = @CommandLineArguments, BasePlus = @BasePlus, InstallerType = @InstallerType,
                InstallOrderIndex = @InstallOrderIndex, ModuleType = @ModuleType, OS = @OS, PartId = @PartId, PartType = @PartType, PathToRelease = @PathToRelease, Temporary = @Temporary, Icon = @Icon, Type = @Type, Version = @Version, READFlag = @READFlag, UpdateFlag = @UpdateFlag,
                UpdateVersion = @UpdateVersion, InstallOn = @InstallOn, HasUpdate = @HasUpdate, HasLearn = @HasLearn, CustomerLabel = @CustomerLabel,
                Reboot = @Reboot, HideForManageList = @HideForManageList, ReleaseType = @ReleaseType, GUIDx86 = @GUIDx86, GUIDx64 = @GUIDx64 where ReleaseId=@ReleaseId;";

        /// <summary>
        /// Update the SQL_UPDATE_SOFTWARE_INFO_BY_SMID
        /// </summary>
        private const string SQL_UPDATE_SOFTWARE_INFO_BY_SMID = @"update SoftwareInformationTable set ReleaseId=@ReleaseId, OriginalReleaseId = @OriginalReleaseId, InstalledSize = @InstalledSize, PathtoApplication = @PathtoApplication, Uninstallable = @Uninstallable,
                UninstallCommand = @UninstallCommand, UninstallRebootShutdown = @UninstallRebootShutdown, VersionCheckAfterInstallation = @VersionCheckAfterInstallation, TotalSize = @TotalSize,
                VerificationPath = @VerificationPath, RebootSetting = @RebootSetting, Vendor = @Vendor, Recoverable = @Recoverable, SetupFile = @SetupFile, CommandLineArguments = @CommandLineArguments, BasePlus = @BasePlus, InstallerType = @InstallerType,
                InstallOrderIndex = @InstallOrderIndex, ModuleType = @ModuleType, OS = @OS, PartId = @PartId, PartType = @PartType, PathToRelease = @PathToRelease, Temporary = @Temporary, Icon = @Icon, Type = @Type, Version = @Version, READFlag = @READFlag, UpdateFlag = @UpdateFlag,
                UpdateVersion = @UpdateVersion, InstallOn = @InstallOn, HasUpdate = @HasUpdate, HasLearn = @HasLearn, CustomerLabel = @CustomerLabel,
                Reboot = @Reboot, HideForManageList = @HideForManageList, ReleaseType = @ReleaseType, GUIDx86 = @GUIDx86, GUIDx64 = @GUIDx64 where SMID = @SMID;";

        /// <summary>
        /// Update the SoftwareCategoryTable
        /// </summary>
        private const string SQLCOMMANDUPDATECATEGORY = @"update SoftwareCategoryTable set CategoryID = @CategoryID, MainCategoryID = @MainCategoryID where SMID=@SMID;";

        /// <summary>
        /// Update the VersionInformationTable
        /// </summary>
        private const string SQLCOMMANDUPDATEVERSION = @"update VersionInformationTable set SMDFFormatVersion = @SMDFFormatVersion, Timestamp = @Timestamp, Series = @Series, LangRegion = @LangRegion, SMSnapshotId = @SMSnapshotId, EngineeringOrganization = @EngineeringOrganization;";

        /// <summary>
        /// Update the SoftwareLocalization
        /// </summary>
        private const string SQLCOMMANDUPDATELOCALIZATION = @"update SoftwareLocalization SET Name = @Name, Summary = @Summary where ReleaseId = @ReleaseId AND Language = @Language;";

        /// <summary>
        /// Update the SoftwareCategoryLocalization
        /// </summary>
        private const string SQLCOMMANDUPDATECATEGORYLOCALIZATION = @"update SoftwareCategoryLocalization SET cns_CN = @cns_CN, cnt_TW = @cnt_TW, en_int = @en_int, fr_int = @fr_int, ja_JP = @ja_JP, ko_KR = @ko_KR, de_DE = @de_DE, En_GB = @En_GB,
              es_ES = @es_ES, fr_FR = @fr_FR, it_IT = @it_IT, nl_NL = @nl_NL, ru_RU = @ru_RU, en_CA = @en_CA, en_US = @en_US, es_lat = @es_lat, fr_CA = @fr_CA, pt_BR = @pt_BR, cs = @cs, el = @el, hu = @hu, pl = @pl, sk = @sk, th = @th, 
            bg = @bg, ro = @ro, tr = @tr  WHERE CategoryId = @CategoryId;";

        /// <summary>
        /// Update specified columns of the SoftwareInformationTable
        /// </summary>
        private string SQLCOMMANDUPDATEITEMS = @"update SoftwareInformationTable set {0} where ReleaseId = @ReleaseId;";

        /// <summary>
        /// Update the SoftwareLearnFiles
        /// </summary>
        private const string SQLCOMMANDUPDATELEARNFILES = @"update SoftwareLearnFiles SET SMID = @SMID, Language = @Language, PathLearnXML = @PathLearnXML, PathContent = @PathContent, PathBackground = @PathBackground, PathMovie = @PathMovie WHERE SMID = @SMID AND Language = @Language;";

        /// <summary>
        /// Update the XSMDFUpdateRecorder
        /// </summary>
        private const string SQLCOMMANDUPDATEUPDATERECORDER = @"update XSMDFUpdateRecorder SET FileName = @FileName, IconPath = @IconPath, Type = @Type WHERE SMID = @SMID;";
        #endregion Update SQL

        #region Delete SQL
        /// <summary>
        /// The command of deleting data from the SoftwareLocalization
        /// </summary>
        private const string SQLCOMMANDDELETELOCALIZATION = @"DELETE FROM SoftwareLocalization WHERE ReleaseId = @ReleaseId;";

        /// <summary>
        /// The command of deleting data to the SoftwareInformationTable
        /// </summary>
        private const string SQLCOMMANDDELETE = @"DELETE FROM SoftwareInformationTable WHERE ReleaseId = @ReleaseId;";

        /// <summary>
        /// The command of deleting software category information.
        /// </summary>
        private const string SQLCOMMANDDELETECATEGORY = @"DELETE FROM SoftwareCategoryTable WHERE SMID = @SMID;";

        /// <summary>
        /// The command of deleting data from the SoftwareCategoryLocalization
        /// </summary>
        private const string SQLCOMMANDDELETECATEGORYLOCALIZED = @"DELETE FROM SoftwareCategoryLocalization WHERE CategoryId = @CategoryId;";

        /// <summary>
        /// the command of deleting data from SoftwareLearnFile
        /// </summary>
        private const string SQLCOMMANDDELETELEARNFILES = @"DELETE FROM SoftwareLearnFiles WHERE SMID = @SMID;";

        /// <summary>
        /// the command of deleting data from XSMDFUpdateRecorder
        /// </summary>
        private const string SQLCOMMANDDELETEUPDATERECORDER = @"DELETE FROM XSMDFUpdateRecorder WHERE SMID = @SMID;";
        #endregion Delete SQL

        #region Vild Database
        /// <summary>
        /// SQL of validation the database
        /// </summary>
        private const string SQLCOMMANDVALIDDATABASE = @"SELECT COUNT(*) FROM sqlite_master where type='table'";
        #endregion

        /// <summary>
        /// The path of database which can storge the learn information of Bussiness software
        /// </summary>
        private string _dbFilePath = VCPathManager.VCProgramDataPath + @"SoftwareInformation.db";

        /// <summary>
        /// The lock object for the database access
        /// </summary>
        private static object _syncRoot = new object();

        /// <summary>
        /// Creates the needed tables.
        /// </summary>
        public void CreateAllTables()
        {
            // Creates the schema only when no file exists at _dbFilePath. That path is
            // VCPathManager.VCProgramDataPath with the file name appended directly, so the base
            // path must already end in a separator. An existing file, even an empty or partial
            // one, skips every CREATE. Failures are swallowed, so callers learn whether the tables
            // exist only through ValidDatabase.
            try
            {
                if (!File.Exists(_dbFilePath))
                {
                    // The seven statements run in this fixed order. If one throws, the catch ends
                    // the method and the later tables are not created, which ValidDatabase then
                    // reports as a count below seven.
                    SQLiteHelper.ExecuteNonQuery(SQLCAREATTABLESOFTWAREINFO, null);
                    SQLiteHelper.ExecuteNonQuery(SQLSOFTWARESUBTABLE, null);
                    SQLiteHelper.ExecuteNonQuery(SQLCREATEXMLINFORMATIONTABLE, null);
                    SQLiteHelper.ExecuteNonQuery(SQLCREATESOFTWARELOCALIZATION, null);
                    SQLiteHelper.ExecuteNonQuery(SQLCREATESOFTWARECATEGORYLOCALIZATION, null);
                    SQLiteHelper.ExecuteNonQuery(SQLCREATELEARNFILEINFORMATION, null);
                    SQLiteHelper.ExecuteNonQuery(SQLCREATEUPDATERECODER,null);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Insert software learn file information.
        /// </summary>
        /// <param name="softwareLearnFile">The software learn file.</param>
        public void InsertSoftwareLearnFileInfo(SoftwareLearnFile softwareLearnFile)
        {
            // Takes the static _syncRoot, so writes from any instance in the process are
            // serialized with the reads that lock it too. There is no catch here, so a database
            // failure reaches the caller once the lock is released.
            lock (_syncRoot)
            {
                // A null or empty SMID skips the insert without any error. A null
                // softwareLearnFile throws before this check.
                if (!string.IsNullOrEmpty(softwareLearnFile.SMID))
                {
                    // Each parameter is named by a column constant that matches an @-placeholder
                    // of SQLCOMMANDINSERTLEARNINFORMATION. The table has no key, so inserting the
                    // same SMID and language twice stores two rows, and GetLearnContentsPath reads
                    // only the first one returned.
                    SQLiteHelper.ExecuteNonQuery(SQLCOMMANDINSERTLEARNINFORMATION,
                    new SQLiteParameter(SMID, softwareLearnFile.SMID),
                    new SQLiteParameter(LANGUAGE, softwareLearnFile.Language),
                    new SQLiteParameter(PAHTLEARNXML, softwareLearnFile.PathLearnXML),
                    new SQLiteParameter(PATHCONTENT, softwareLearnFile.PathContent),
                    new SQLiteParameter(PATHBACKGROUND, softwareLearnFile.PathBackground),
                    new SQLiteParameter(PATHMOVIE, softwareLearnFile.PathMovie)
                    );
                }
            }
        }

        /// <summary>
        /// Insert update smdf recorder
        /// </summary>
        /// <param name="strSMID">The software id.</param>
        /// <param name="strFilename">The local file path.</param>
        /// <param name="strIconPath">The icon file path.</param>
        /// <param name="strType">The file type.</param>
        public void InsertUpdateSMDFRecorder(string strSMID, string strFilename, string strIconPath, string strType)
        {
            // Adds the row that GetSMDFUpdateRecorder and GetSMDFALLUpdateRecorder read later.
            // SMID is the primary key of XSMDFUpdateRecorder, so a second insert for the same id
            // is rejected by SQLite. With no catch here, that exception reaches the caller.
            // UpdateUpdateSMDFRecorder changes an existing row instead.
            lock (_syncRoot)
            {
                // Null or empty ids are ignored without any error.
                if (!string.IsNullOrEmpty(strSMID))
                {
                    // The four values bind by name to @SMID, @FileName, @IconPath and @Type.
                    // strFilename is treated as a path later: GetSMDFALLUpdateRecorder trims it to
                    // its file name, and the "FilePath" keyword of GetSMDFUpdateRecorder returns
                    // it whole.
                    SQLiteHelper.ExecuteNonQuery(SQLCOMMANDINSERTUPDATERECORDER,
                    new SQLiteParameter(SMID, strSMID),
                    new SQLiteParameter(FILENAME, strFilename),
                    new SQLiteParameter(ICONPATH, strIconPath),
                    new SQLiteParameter(TYPE, strType));
                }
            }
        }
        /// <summary>
        /// InsertLocalization the table.
        /// </summary>
        /// <param name="software">The software name and summary.</param>
        public void InsertLocalization(SoftwareNameSummary software)
        {
            // Stores one name and summary for one release in one language. SoftwareLocalization
            // has no key, so repeated calls for the same release and language add duplicates.
            // UpdateLocationDataTable changes existing rows, and DeleteLocalizationData removes
            // every language of a release.
            lock (_syncRoot)
            {
                // Rows are looked up by ReleaseId, so an empty one is skipped. The SMID is stored
                // as given, even if empty.
                if (!string.IsNullOrEmpty(software.ReleaseId))
                {
                    // Language is stored exactly as passed. Readers look it up after the AP
                    // remapping of en_US to en_int and fr_FR to fr_int, so for region AP these two
                    // languages are found only when stored as en_int or fr_int.
                    SQLiteHelper.ExecuteNonQuery(SQLCOMMANDINSERTLOCALIZATION,
                    new SQLiteParameter(SMID, software.SMID),
                    new SQLiteParameter(RELEASEID, software.ReleaseId),
                    new SQLiteParameter(LANGUAGE, software.Language),
                    new SQLiteParameter(NAME, software.Name),
                    new SQLiteParameter(SUMMARY, software.Summary));
                }
            }
        }
        /// <summary>
        /// InsertCategory the table.
        /// </summary>
        /// <param name="softwareLocationInfo">The software category.</param>
        public void InsertLocalizedCategory(SoftwareLocationInfo softwareLocationInfo)
        {
            // Adds one row of category names, with one column per language. CategoryId is the
            // primary key of SoftwareCategoryLocalization, so a repeated id fails. Without a catch
            // here, that error reaches the caller.
            lock (_syncRoot)
            {
                // A null or empty Categroyid skips the insert.
                if (!string.IsNullOrEmpty(softwareLocationInfo.Categroyid))
                {
                    // false selects the CategoryId form of AddSqliteParameterforLocal. The first
                    // of the 28 parameters is then the category id, followed by the 27 language
                    // columns that SQLCOMMANDINSERTCATEGORYLOCALIZED lists.
                    SQLiteParameter[] parameter = AddSqliteParameterforLocal(softwareLocationInfo,false);
                    SQLiteHelper.ExecuteNonQuery(SQLCOMMANDINSERTCATEGORYLOCALIZED, parameter);
                }
            }
        }

        /// <summary>
        /// Insert information to the table.
        /// </summary>
        /// <param name="softwareItem">The software items.</param>
        public void InsertTable(SoftwareInformation[] softwareItem)
        {
            // Inserts every release under one hold of the lock, so no other locked member can run
            // between the rows. There is no catch: a duplicate ReleaseId breaks the primary key,
            // the exception leaves the loop, and later items are not attempted, while earlier ones
            // have already been sent.
            lock (_syncRoot)
            {
                // A null array throws here, and an empty array does nothing.
                foreach (SoftwareInformation singleSoftware in softwareItem)
                {
                    // Items without a ReleaseId are skipped, since that column is the primary key
                    // and NOT NULL.
                    if (!string.IsNullOrEmpty(singleSoftware.ReleaseID))
                    {
                        // AddSqliteParameter builds all forty named values. The INSERT lists its
                        // placeholders in the CREATE TABLE column order, so a new column must be
                        // added together to the CREATE text, this INSERT, both UPDATE statements,
                        // AddSqliteParameter and every reader mapping.
                        SQLiteParameter[] parameter = AddSqliteParameter(singleSoftware);
                        SQLiteHelper.ExecuteNonQuery(SQLCOMMANDINSERT, parameter);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the info to the sqlite.
        /// </summary>
        /// <param name="softwareCategory">The software category.</param>
        public void InsertCategoryInfo(SoftwareCategory softwareCategory)
        {
            // Links a software id to a category. SoftwareCategoryTable has no key, so one SMID can
            // hold many rows, which is how Getsoftware and GetSoftwareList gather several
            // categories per item. Every failure, including a null argument, is swallowed, so the
            // caller gets no sign that nothing was stored.
            try
            {
                lock (_syncRoot)
                {
                    // MainCategoryID later decides whether the row becomes the main category or a
                    // sub category. Getsoftware and GetSoftwareList use different rules for that
                    // choice.
                    SQLiteHelper.ExecuteNonQuery(SQLCOMMANDINSERTCATEGORY,
                   new SQLiteParameter(SMID, softwareCategory.SMID),
                   new SQLiteParameter(CATEGORYID, softwareCategory.CategoryID),
                   new SQLiteParameter(MAINCATEGORYID, softwareCategory.MainCategoryID));
                }
            }
            catch
            { }
        }

        /// <summary>
        /// determines whether the Software item is exist
        /// </summary>
        /// <param name="softwareItem">The Software item.</param>
        /// <returns>Return the value of whether the sqltable is contained the item</returns>
        public bool IsExistSoftwareItem(SoftwareInformation softwareItem)
        {
            // Reports whether a row with the item's ReleaseID exists. Only ReleaseID is compared,
            // no other field.
            bool result = false;

            try
            {
                lock (_syncRoot)
                {
                    SQLiteDataReader reader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTONEITEM,
                       new SQLiteParameter(RELEASEID, softwareItem.ReleaseID));
                    // Read returns true when the query yields at least one row. Since ReleaseId is
                    // the primary key, there is at most one.
                    result = reader.Read();
                    reader.Close();
                }
            }
            catch
            {
                // Any failure, including a null softwareItem or a missing table, is reported as
                // not found. So false here does not prove the row is absent.
                result = false;
            }

            return result;
        }

        /// <summary>
        /// determines whether the Software item is exist
        /// </summary>
        /// <param name="strReleaseID">The release id</param>
        /// <returns>Return the value of whether the sqltable is contained the item</returns>
        public bool IsExistSoftwareItem(string strReleaseID)
        {
            // Same check as the overload above, taking the release id directly instead of reading
            // it from an item.
            bool result = false;

            try
            {
                lock (_syncRoot)
                {
                    SQLiteDataReader reader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTONEITEM,
                       new SQLiteParameter(RELEASEID, strReleaseID));
                    result = reader.Read();
                    reader.Close();
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// determines whether the Software item is exist
        /// </summary>
        /// <param name="keyWords">The release id</param>
        /// <param name="bSMID">if set to <c>true</c> [b SMID].</param>
        /// <returns>
        /// Return the value of whether the sqltable is contained the item
        /// </returns>
        public bool IsExistSoftwareItem(string keyWords, bool bSMID)
        {
            // bSMID chooses the lookup column: true searches by SMID, false by ReleaseId. For
            // example, keyWords "X" with bSMID true selects rows WHERE SMID = 'X', and the result
            // is true when any release of that software is stored.
            bool result = false;

            try
            {
                lock (_syncRoot)
                {
                    // The single parameter slot is filled inside the branch, so its name matches
                    // the placeholder of the statement that branch runs.
                    SQLiteParameter[] parameter = new SQLiteParameter[1];

                    SQLiteDataReader reader = null;

                    if (bSMID)
                    {
                        parameter[0] = new SQLiteParameter(SMID, keyWords);
                        // SQLCOMMANDSELECTONEITEMBYSMIDANDRELEASEID filters on SMID alone, so any
                        // release row of that software makes the result true.
                        reader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTONEITEMBYSMIDANDRELEASEID, parameter);
                    }
                    else
                    {
                        parameter[0] = new SQLiteParameter(RELEASEID, keyWords);
                        reader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTONEITEM, parameter);
                    }
                    // reader is assigned in both branches, so it is set by the time Read runs.
                    result = reader.Read();
                    reader.Close();
                }
            }
            catch
            {
                // Errors become false, as in the other overloads.
                result = false;
            }

            return result;
        }
        /// <summary>
        /// Valids the database.
        /// </summary>
        public bool ValidDatabase()
        {
            // Counts the tables listed in sqlite_master and accepts the database only when there
            // are exactly seven, the number CreateAllTables creates. One table more or one less
            // makes this return false.
            bool result = false;

            try
            {
                lock (_syncRoot)
                {
                    SQLiteDataReader reader = SQLiteHelper.ExecuteReader(SQLCOMMANDVALIDDATABASE, null);
                    if (reader.Read())
                    {
                        int count = reader.GetInt32(0);
                        // Example: after a full CreateAllTables, sqlite_master lists the seven
                        // tables, so count is 7 and the result is true. If the fourth CREATE had
                        // failed, only three tables exist and the result is false. Adding a table
                        // to the schema means changing this number.
                        if (count == 7)
                        {
                            result = true;
                        }
                    }
                    reader.Close();
                }
            }
            catch
            {
                // A missing or unreadable file counts as invalid instead of throwing.
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Update the LocationData table
        /// </summary>        
        /// <param name="software">The software infomation.</param>
        public void UpdateLocationDataTable(SoftwareNameSummary software)
        {
            // Rewrites Name and Summary of existing rows that match both ReleaseId and Language.
            // It never inserts, so a language with no row stays absent until InsertLocalization
            // adds it.
            try
            {
                lock (_syncRoot)
                {
                    // Empty release ids are skipped, and any failure below is swallowed.
                    if (!string.IsNullOrEmpty(software.ReleaseId))
                    {
                        SQLiteHelper.ExecuteNonQuery(SQLCOMMANDUPDATELOCALIZATION,
                        new SQLiteParameter(SMID, software.SMID),
                        new SQLiteParameter(RELEASEID, software.ReleaseId),
                        new SQLiteParameter(LANGUAGE, software.Language),
                        new SQLiteParameter(NAME, software.Name),
                        new SQLiteParameter(SUMMARY, software.Summary));
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Update learn file information.
        /// </summary>
        /// <param name="softwareLearnFile">The software learn file.</param>
        public void UpdateLearnFileInfo(SoftwareLearnFile softwareLearnFile)
        {
            // Overwrites the learn file rows with the same SMID and Language. If none exists
            // nothing is written, so InsertSoftwareLearnFileInfo must have run earlier. Failures,
            // including a null argument, are swallowed.
            try
            {
                lock (_syncRoot)
                {
                    // SMID and Language are set to the same values they are matched on, so those
                    // two columns never change; only the four paths are replaced.
                    SQLiteHelper.ExecuteNonQuery(SQLCOMMANDUPDATELEARNFILES,
                    new SQLiteParameter(SMID, softwareLearnFile.SMID),
                     new SQLiteParameter(LANGUAGE, softwareLearnFile.Language),
                    new SQLiteParameter(PAHTLEARNXML, softwareLearnFile.PathLearnXML),
                    new SQLiteParameter(PATHCONTENT, softwareLearnFile.PathContent),
                    new SQLiteParameter(PATHBACKGROUND, softwareLearnFile.PathBackground),
                    new SQLiteParameter(PATHMOVIE, softwareLearnFile.PathMovie)
                    );
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Updates the update SMDF recorder.
        /// </summary>
        /// <param name="strSMID">The software id.</param>
        /// <param name="strFileName">The file path.</param>
        /// <param name="strIconPath">The icon file path.</param>
        /// <param name="strType">The file type.</param>
        public void UpdateUpdateSMDFRecorder(string strSMID, string strFileName, string strIconPath, string strType)
        {
            // Changes FileName, IconPath and Type of the recorder row keyed by strSMID. A missing
            // row leaves the table unchanged, and errors are swallowed, so the caller must have
            // used InsertUpdateSMDFRecorder first.
            try
            {
                lock (_syncRoot)
                {
                    SQLiteHelper.ExecuteNonQuery(SQLCOMMANDUPDATEUPDATERECORDER,
                    new SQLiteParameter(SMID, strSMID),
                    new SQLiteParameter(FILENAME, strFileName),
                    new SQLiteParameter(ICONPATH, strIconPath),
                    new SQLiteParameter(TYPE, strType));
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Update information to the table.
        /// </summary>
        /// <param name="softwareItem">The software infomation.</param>
        public bool UpdateTable(SoftwareInformation softwareItem)
        {
            // Rewrites every column except ReleaseId, including SMID, on the row whose ReleaseId
            // matches. The result is true once the statement ran without throwing, even if no row
            // matched, because the affected-row count is not checked. false only means an
            // exception was caught.
            bool isSuccess = false;
            try
            {
                lock (_syncRoot)
                {
                    // The same forty-parameter set as the insert is reused, and only @ReleaseId in
                    // the WHERE clause picks the row. Every other field, flags and GUIDs included,
                    // must carry its current value, or the stored value is overwritten.
                    SQLiteParameter[] parameter = AddSqliteParameter(softwareItem);

                    SQLiteHelper.ExecuteNonQuery(SQLCOMMANDUPDATESOFTWAREINFORMATION, parameter);

                    isSuccess = true;
                }
            }
            catch
            {
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Updates the software info table by SMID.
        /// </summary>
        /// <param name="softwareItem">The software item.</param>
        /// <returns>Return the update result.</returns>
        public bool UpdateSoftwareInfoTableBySMID(SoftwareInformation softwareItem)
        {
            // Matches on SMID and also writes ReleaseId, so every row with that SMID gets the same
            // ReleaseId. With one stored release for the SMID, this moves the row to the new
            // release id. With two or more, or if another row already holds that ReleaseId, the
            // primary key makes SQLite reject the update and the method returns false.
            bool isSuccess = false;
            try
            {
                lock (_syncRoot)
                {
                    SQLiteParameter[] parameter = AddSqliteParameter(softwareItem);
                    SQLiteHelper.ExecuteNonQuery(SQL_UPDATE_SOFTWARE_INFO_BY_SMID, parameter);
                    // As with UpdateTable, true does not mean a row was found.
                    isSuccess = true;
                }
            }
            catch
            {
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Update information to the table only if.
        /// </summary>
        /// <param name="softwareItem">The software item.</param>
        /// <param name="field">The field.</param>
        /// <returns>Return whether the update is done</returns>
        public bool UpdateItems(SoftwareInformation softwareItem, string field)
        {
            // Updates one named column of one release. Only the field "icon" is handled, compared
            // without regard to case. For example, field "Icon" becomes "icon", the command
            // becomes update SoftwareInformationTable set Icon = @Icon where ReleaseId =
            // @ReleaseId;, and true is returned. Any other field leaves the table untouched and
            // returns false. A null field throws inside the try and also returns false.
            bool isSuccess = false;
            try
            {
                lock (_syncRoot)
                {
                    string updateCommond = string.Empty;
                    SQLiteParameter[] parameter = null;

                    // ToLowerInvariant makes the match independent of the current culture, so
                    // "ICON" maps to "icon" on any system.
                    switch (field.ToLowerInvariant())
                    {
                        case "icon":
                            // SQLCOMMANDUPDATEITEMS is an instance string whose {0} slot takes the
                            // whole SET clause. The text placed here is a fixed literal, never
                            // caller input.
                            updateCommond = string.Format(SQLCOMMANDUPDATEITEMS, "Icon = @Icon");
                            parameter = new SQLiteParameter[]
                                    {
                                        new SQLiteParameter(ICON, softwareItem.Icon),
                                        new SQLiteParameter(RELEASEID, softwareItem.ReleaseID)
                                    };
                            break;
                        default:
                            break;
                    }
                    // parameter stays null for fields that are not handled, which turns the
                    // default branch into a false result without running any SQL.
                    if (parameter != null)
                    {
                        SQLiteHelper.ExecuteNonQuery(updateCommond, parameter);
                        isSuccess = true;
                    }
                    else
                    {
                        isSuccess = false;
                    }
                }
            }
            catch
            {
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Updates the VersionInformationTable.
        /// </summary>
        /// <param name="smdfVersion">The SMDF format version.</param>
        /// <param name="timeStamp">The Timestamp.</param>
        /// <param name="series">The Series.</param>
        /// <param name="langRegion">The Lang region.</param>
        /// <param name="smSnapshotId">The SM snapshot id.</param>
        /// <param name="engineeringOrganization">The engineering organization.</param>
        public void UpdateVersionInformationTable(string smdfVersion,
                                                  string timeStamp, string series,
                                                  string langRegion, string smSnapshotId,
                                                  string engineeringOrganization)
        {
            // The statement has no WHERE clause, so it overwrites these six columns in every row
            // of VersionInformationTable. On an empty table nothing happens, so InsertVersionTable
            // must have added the header row first. Errors are swallowed.
            lock (_syncRoot)
            {
                using (SQLiteConnection conn = new SQLiteConnection())
                {
                    try
                    {
                        SQLiteHelper.ExecuteNonQuery(SQLCOMMANDUPDATEVERSION,
                        new SQLiteParameter(SMDFFORMATVERSION, smdfVersion),
                        new SQLiteParameter(TIMESTAMP, timeStamp),
                        new SQLiteParameter(SERIES, series),
                        new SQLiteParameter(LANGREGION, langRegion),
                        new SQLiteParameter(SMSNAPSHOTID, smSnapshotId),
                        new SQLiteParameter(ENGINEERINGORGANIZATION, engineeringOrganization));
                    }
                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// Update category id information.
        /// </summary>
        /// <param name="softwareCategory">The software category.</param>
        public void UpdateCategoryIdInformation(SoftwareCategory softwareCategory)
        {
            // Sets the same CategoryID and MainCategoryID on every category row of this SMID. A
            // software with several category rows therefore ends up with identical rows. Failures
            // are swallowed.
            try
            {
                lock (_syncRoot)
                {
                    SQLiteHelper.ExecuteNonQuery(SQLCOMMANDUPDATECATEGORY,
                   new SQLiteParameter(SMID, softwareCategory.SMID),
                   new SQLiteParameter(CATEGORYID, softwareCategory.CategoryID),
                   new SQLiteParameter(MAINCATEGORYID, softwareCategory.MainCategoryID));
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Inserts the table.
        /// </summary>
        /// <param name="smdfVersion">The SMDF format version.</param>
        /// <param name="timeStamp">The Timestamp.</param>
        /// <param name="series">The Series.</param>
        /// <param name="langRegion">The Lang region.</param>
        /// <param name="smSnapshotId">The SM snapshot id.</param>
        /// <param name="engineeringOrganization">The engineering organization.</param>
        public void InsertVersionTable(string smdfVersion,
                                       string timeStamp, string series,
                                       string langRegion, string smSnapshotId,
                                       string engineeringOrganization)
        {
            // Appends a header row. The table has no key, so repeated calls add more rows, and
            // UpdateVersionInformationTable then rewrites all of them with the same values. Errors
            // are swallowed.
            try
            {
                lock (_syncRoot)
                {
                    SQLiteHelper.ExecuteNonQuery(SQLCOMMANDINSERTVERSION,
                     new SQLiteParameter(SMDFFORMATVERSION, smdfVersion),
                     new SQLiteParameter(TIMESTAMP, timeStamp),
                     new SQLiteParameter(SERIES, series),
                     new SQLiteParameter(LANGREGION, langRegion),
                     new SQLiteParameter(SMSNAPSHOTID, smSnapshotId),
                     new SQLiteParameter(ENGINEERINGORGANIZATION, engineeringOrganization));
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Select one from software category table.
        /// </summary>
        /// <param name="strSMID">The SMID.</param>
        /// <returns>Return the Software category.</returns>
        public SoftwareCategory GetSoftwareCategory(string strSMID)
        {
            // Reads only the first category row for the SMID, though a software may have several.
            // When none exists, a new SoftwareCategory is returned with its fields at their
            // defaults. There is no catch, so a read error reaches the caller once the lock is
            // released.
            lock (_syncRoot)
            {
                SoftwareCategory software = new SoftwareCategory();
                SQLiteDataReader reader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTFORCATEGORY,
                                                      new SQLiteParameter(SMID, strSMID));
                if (reader.Read())
                {
                    // Ordinals 0 to 2 follow the CREATE order: SMID, CategoryID, MainCategoryID.
                    software.SMID = reader.GetString(0);
                    software.CategoryID = reader.GetString(1);
                    software.MainCategoryID = reader.GetString(2);
                }
                reader.Close();

                return software;
            }
        }

        /// <summary>
        /// Gets the software name summary.
        /// </summary>
        /// <param name="strReleaseId">The release id.</param>
        /// <param name="strCulForSMDF">The CUL for SMDF.</param>
        /// <param name="strRegionForSMDF">The region for SMDF.</param>
        /// <returns>Return the software summary.</returns>
        public SoftwareNameSummary GetSoftwareNameSummary(string strReleaseId, string strCulForSMDF, string strRegionForSMDF)
        {
            // Looks up one localized name and summary for a release in one language. When no row
            // matches, it returns an empty SoftwareNameSummary. There is no catch, so errors reach
            // the caller.
            lock (_syncRoot)
            {
                SoftwareNameSummary software = new SoftwareNameSummary();
                SQLiteParameter[] parameter = new SQLiteParameter[2];
                parameter[0] = new SQLiteParameter(RELEASEID, strReleaseId);

                // Region AP remaps two cultures before the lookup: en_US becomes en_int and fr_FR
                // becomes fr_int, so AP with en_US queries Language = 'en_int'. Other cultures and
                // other regions pass unchanged. string.Equals is ordinal and case-sensitive, so
                // "ap" or "EN_US" is not remapped. Getsoftware, GetSustainingSoftwareNameSummary
                // and GetLocalizationNameSummary repeat this mapping, and all four must stay in
                // step.
                if (string.Equals(strRegionForSMDF, AP))
                {
                    if (string.Equals(strCulForSMDF, EN_US))
                    {
                        strCulForSMDF = EN_INT;
                    }

                    // The two checks run one after the other, but a culture changed by the first
                    // can never match the second, so at most one remapping applies.
                    if (string.Equals(strCulForSMDF, FR_FR))
                    {
                        strCulForSMDF = FR_INT;
                    }
                }

                parameter[1] = new SQLiteParameter(LANGUAGE, strCulForSMDF);
                SQLiteDataReader localReader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTLOCALIZATION, parameter);
                if (localReader.Read())
                {
                    // Ordinals follow the SoftwareLocalization column order: SMID, ReleaseId,
                    // Language, Name, Summary.
                    software.SMID = localReader.GetString(0);
                    software.ReleaseId = localReader.GetString(1);
                    software.Language = localReader.GetString(2);
                    software.Name = localReader.GetString(3);
                    software.Summary = localReader.GetString(4);
                }
                localReader.Close();

                return software;
            }
        }

        /// <summary>
        /// Gets the value of a column.
        /// </summary>
        /// <param name="strReleaseId">The release id.</param>
        /// <param name="column">The column.</param>
        /// <returns>Return the value of column.</returns>
        public string GetValueFromTableByReleaseId(string strReleaseId, string column)
        {
            // Returns one column of one release as a string, or an empty string when the row is
            // missing or anything fails. The column name goes into the SQL text, so it passes
            // through QuoteIdentifier first. For example, column "Version" yields SELECT [Version]
            // FROM SoftwareInformationTable WHERE ReleaseId = @ReleaseId;. A name that is not a
            // column makes SQLite fail, and the empty string comes back.
            lock (_syncRoot)
            {
                string description = string.Empty;

                using (SQLiteConnection conn = new SQLiteConnection())
                {
                    try
                    {
                        SQLiteParameter[] parameter = new SQLiteParameter[1];
                        parameter[0] = new SQLiteParameter(RELEASEID, strReleaseId);

                        string command = string.Format(SQLCOMMANDFORMATSELECTLOCALIZATION, QuoteIdentifier(column));
                        SQLiteDataReader localReader = SQLiteHelper.ExecuteReader(command, parameter);
                        if (localReader.Read())
                        {
                            // Only the first selected value of the first row is returned; the
                            // release id is a primary key, so there is at most one row.
                            description = localReader.GetString(0);
                        }
                        localReader.Close();
                    }
                    catch
                    { }
                }

                return description;
            }
        }

        /// <summary>
        /// Gets the sustaining engineering software name summary.
        /// </summary>
        /// <param name="strSMID">The SMID.</param>
        /// <param name="strReleaseId">The release id.</param>
        /// <param name="strCulForSMDF">The CUL for SMDF.</param>
        /// <param name="strRegionForSMDF">The region for SMDF.</param>
        public SoftwareNameSummary GetSustainingSoftwareNameSummary(string strSMID, string strReleaseId, string strCulForSMDF, string strRegionForSMDF)
        {
            // Finds a localized name and summary from another release of the same software: rows
            // with this SMID and language and a ReleaseId different from strReleaseId. If several
            // other releases match, the first row returned wins. If none match, an empty
            // SoftwareNameSummary comes back, and errors reach the caller.
            lock (_syncRoot)
            {
                SoftwareNameSummary software = new SoftwareNameSummary();
                SQLiteParameter[] parameter = new SQLiteParameter[3];

                parameter[0] = new SQLiteParameter(SMID, strSMID);
                parameter[1] = new SQLiteParameter(RELEASEID, strReleaseId);

                if (string.Equals(strRegionForSMDF, AP))
                {
                    if (string.Equals(strCulForSMDF, EN_US))
                    {
                        strCulForSMDF = EN_INT;
                    }

                    if (string.Equals(strCulForSMDF, FR_FR))
                    {
                        strCulForSMDF = FR_INT;
                    }
                }

                // The language slot is filled only after the AP remapping, so it comes last in the
                // array. The SQL refers to it by name, so its position does not matter.
                parameter[2] = new SQLiteParameter(LANGUAGE, strCulForSMDF);
                SQLiteDataReader localReader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTNAMETABLEBYSMIDRELEASEID, parameter);
                if (localReader.Read())
                {
                    software.SMID = localReader.GetString(0);
                    software.ReleaseId = localReader.GetString(1);
                    software.Language = localReader.GetString(2);
                    software.Name = localReader.GetString(3);
                    software.Summary = localReader.GetString(4);
                }
                localReader.Close();

                return software;
            }
        }

        /// <summary>
        /// Gets the one from database with the specified strReleaseId.
        /// </summary>
        /// <param name="strReleaseId">The release id</param>
        /// <param name="strCul">The culture.</param>
        public SoftwareInformation Getsoftware(string strSMID, string strReleaseId, string strCul,
                                               string strCulForSMDF, string strRegionForSMDF)
        {
            // Builds one full SoftwareInformation: the main row by strReleaseId, categories by
            // strSMID, category names from the localization column named by strCul, and name and
            // summary in strCulForSMDF. The category and localization steps also run when no main
            // row was found, so an unknown release still returns an object carrying the categories
            // of strSMID. Any exception stops the remaining steps and returns what was filled so
            // far.
            lock (_syncRoot)
            {
                SoftwareInformation software = new SoftwareInformation();

                SQLiteConnection localConnection = new SQLiteConnection();
                try
                {
                    SQLiteDataReader reader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTONEITEM,
                        new SQLiteParameter(RELEASEID, strReleaseId));
                    // Only the first row is used, and the primary key allows at most one.
                    if (reader.Read())
                    {
                        string strIconPath = string.Empty;
                        // Ordinals 0 to 39 must match the column order of the CREATE TABLE text.
                        // For example, ordinal 6 is UninstallCommand, which fills
                        // UninstallAppCommand, and ordinal 20 is OS, which fills Os.
                        SoftwareInformation softItem = new SoftwareInformation
                        {
                            SMID = reader.GetString(0),
                            ReleaseID = reader.GetString(1),
                            OriginalReleaseID = reader.GetString(2),
                            InstalledSize = reader.GetString(3),
                            PathToApplication = reader.GetString(4),
                            Uninstallable = reader.GetBoolean(5),
                            UninstallAppCommand = reader.GetString(6),
                            UninstallRebootShutdown = reader.GetString(7),
                            VersionCheckAfterInstallation = reader.GetString(8),
                            TotalSize = reader.GetString(9),
                            VerificationPath = reader.GetString(10),
                            RebootSetting = reader.GetString(11),
                            Vendor = reader.GetString(12),
                            Recoverable = reader.GetBoolean(13),
                            SetupFile = reader.GetString(14),
                            CommandLineArguments = reader.GetString(15),
                            BasePlus = reader.GetBoolean(16),
                            InstallerType = reader.GetString(17),
                            InstallOrderIndex = reader.GetString(18),
                            ModuleType = reader.GetString(19),
                            Os = reader.GetString(20),
                            PartId = reader.GetString(21),
                            PartType = reader.GetString(22),
                            PathToRelease = reader.GetString(23),
                            Temporary = reader.GetBoolean(24),
                            Icon = reader.GetString(25),
                            Type = reader.GetString(26),
                            Version = reader.GetString(27),
                            READFlag = reader.GetBoolean(28),
                            UpdateFlag = reader.GetBoolean(29),
                            UpdateVersion = reader.GetString(30),
                            InstallOn = reader.GetString(31),
                            HasUpdate = reader.GetBoolean(32),
                            HasLearn = reader.GetBoolean(33),
                            CustomerLabel = reader.GetString(34),
                            Reboot = reader.GetBoolean(35),
                            HideForManageList = reader.GetBoolean(36),
                            ReleaseType = reader.GetString(37),
                            GUIDx86 = reader.GetString(38),
                            GUIDx64 = reader.GetString(39),
                        };

                        // The object is replaced only when a row exists, so a missing release
                        // leaves every field at its default value.
                        software = softItem;
                    }
                    reader.Close();
                    //category information
                    SQLiteDataReader cateReader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTFORCATEGORY,
                                                         new SQLiteParameter(SMID, strSMID));
                    // Each category row of strSMID becomes one SoftwareCategory, in table order.
                    // CategoryName stays unset until the localization pass below.
                    List<SoftwareCategory> listCategoryInfo = new List<SoftwareCategory>();
                    while (cateReader.Read())
                    {
                        SoftwareCategory category = new SoftwareCategory
                        {
                            SMID = cateReader.GetString(0),
                            CategoryID = cateReader.GetString(1),
                            MainCategoryID = cateReader.GetString(2),
                        };

                        listCategoryInfo.Add(category);

                    }
                    cateReader.Close();
                    //Localization category informaiton
                    SQLiteParameter[] cateParameter = new SQLiteParameter[1];

                    // The culture is a column name of SoftwareCategoryLocalization, such as en_US
                    // or ja_JP, so it is bracket-quoted and formatted into the SQL, while
                    // CategoryId stays a bound parameter. A culture with no matching column makes
                    // the first query fail, and the catch ends the method.
                    string cateColumn = string.Format(SQLCOMMANDSELECTCATEGORYLOCALIZATION, QuoteIdentifier(strCul));
                    foreach (SoftwareCategory categoryItem in listCategoryInfo)
                    {
                        // The one-slot array is reused for every category, with a new parameter
                        // each time.
                        cateParameter[0] = new SQLiteParameter(CATEGORYID, categoryItem.CategoryID);
                        SQLiteDataReader categoryReader = SQLiteHelper.ExecuteReader(cateColumn, cateParameter);
                        if (categoryReader.Read())
                        {
                            // A category without a localization row keeps its name unset.
                            categoryItem.CategoryName = categoryReader.GetString(0);
                        }
                        categoryReader.Close();
                    }
                    software.CategoryInfo = listCategoryInfo.ToArray();
                    //MainCategory Mapping
                    LearnCategory mainCate = new LearnCategory();
                    List<LearnCategory> subCateList = new List<LearnCategory>();
                    // idItem is 0, so the tests below compare against the string "0".
                    int idItem = 0;
                    foreach (SoftwareCategory categoryItem in software.CategoryInfo)
                    {
                        // A category is the main one when its own id is not "0" and its
                        // MainCategoryID is "0"; every other row becomes a sub category. For
                        // example, rows (5, "0") and (9, "5") give main category 5 and sub
                        // category 9. mainCate is a single object, so if several rows qualify, the
                        // last one's values are kept. GetSoftwareList uses a different test: an
                        // empty MainCategoryID.
                        if (!string.Equals(categoryItem.CategoryID, idItem.ToString()) && string.Equals(categoryItem.MainCategoryID, idItem.ToString()))
                        {
                            mainCate.CategoryId = categoryItem.CategoryID;
                            mainCate.CategoryName = categoryItem.CategoryName;
                            mainCate.SMID = software.SMID;
                            software.MainCategory = mainCate;
                        }
                        else
                        {
                            LearnCategory subCate = new LearnCategory();
                            subCate.CategoryId = categoryItem.CategoryID;
                            subCate.CategoryName = categoryItem.CategoryName;
                            subCate.SMID = software.SMID;
                            subCateList.Add(subCate);
                        }
                    }
                    // If no row qualifies as main, MainCategory is not assigned here.
                    // SubCategoryArray always holds every row that was not taken as main.
                    software.SubCategoryArray = subCateList.ToArray();

                    //localization information
                    SQLiteParameter[] parameter = new SQLiteParameter[2];
                    parameter[0] = new SQLiteParameter(RELEASEID, strReleaseId);

                    // Check for the AP, The default is en_US, but Current SMDF is en_int
                    if (string.Equals(strRegionForSMDF, AP))
                    {
                        if (string.Equals(strCulForSMDF, EN_US))
                        {
                            strCulForSMDF = EN_INT;
                        }

                        if (string.Equals(strCulForSMDF, FR_FR))
                        {
                            strCulForSMDF = FR_INT;
                        }
                    }
                    // The remapped culture is used only for this lookup. The category names above
                    // used strCul unchanged.
                    parameter[1] = new SQLiteParameter(LANGUAGE, strCulForSMDF);
                    SQLiteDataReader localReader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTLOCALIZATION, parameter);
                    if (localReader.Read())
                    {
                        // Only Name and Summary (ordinals 3 and 4) are copied. When no row exists
                        // in this language they stay unset, since this method has no fallback
                        // language, unlike GetSoftwareList.
                        software.Name = localReader.GetString(3);
                        software.Summary = localReader.GetString(4);
                    }
                    localReader.Close();
                }
                catch
                { }
                finally
                {
                    if (localConnection != null)
                    {
                        localConnection.Dispose();
                    }
                }

                return software;
            }
        }

        /// <summary>
        /// Gets the SMDF update recorder.
        /// </summary>
        /// <param name="strSMID">The software id.</param>
        /// <param name="keyWords">The compare key words.</param>
        /// <returns>Return the current file path or the path in the update record.</returns>
        public string GetSMDFUpdateRecorder(string strSMID, string keyWords)
        {
            // Returns one stored column of the recorder row for strSMID, chosen by keyWords:
            // "IconPath" gives the IconPath column and "FilePath" gives the FileName column. Any
            // other keyword, a missing row or an error yields an empty string. The match is
            // ordinal and case-sensitive, so "iconpath" returns empty.
            string updateContent = string.Empty;
            lock (_syncRoot)
            {
                SQLiteConnection localConnection = new SQLiteConnection();

                try
                {
                    SQLiteDataReader readerupdate = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTUPDATERECODER,
                            new SQLiteParameter(SMID, strSMID));
                    // SMID is the primary key of XSMDFUpdateRecorder, so the loop sees at most one
                    // row.
                    while (readerupdate.Read())
                    {
                        // ICONPATH is the column constant "IconPath", reused here as the keyword.
                        // Ordinal 2 is the IconPath column.
                        if (string.Equals(ICONPATH, keyWords))
                        {
                            updateContent = readerupdate.GetString(2);
                        }

                        // The keyword "FilePath" has no constant and selects ordinal 1, the
                        // FileName column.
                        if (string.Equals("FilePath", keyWords))
                        {
                            updateContent = readerupdate.GetString(1);
                        }
                    }
                    readerupdate.Close();
                }
                catch
                { }
                finally
                {
                    if (localConnection != null)
                    {
                        localConnection.Dispose();
                    }
                }
            }

            return updateContent;

        }

        /// <summary>
        /// Gets all SMDF update recorders.
        /// </summary>
        /// <returns>Return the name list of update record</returns>
        public List<string> GetSMDFALLUpdateRecorder()
        {
            // Lists the file-name part of every recorder row's FileName, in table order. For
            // example, a stored path ending in data.bin contributes data.bin. A stored value that
            // ends in a directory separator yields an empty name and is skipped. On an error, the
            // names gathered so far are returned.
            List<string> fileNameList = new List<string>();

            lock (_syncRoot)
            {
                SQLiteConnection localConnection = new SQLiteConnection();
                try
                {
                    SQLiteDataReader readerupdate = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTALLUPDATERECODER);
                    while (readerupdate.Read())
                    {
                        string filePath = readerupdate.GetString(1);
                        // Path.GetFileName drops the directory part, so two recorders with the
                        // same name in different folders both appear under that one name.
                        string strFileName = Path.GetFileName(filePath);
                        if (!string.IsNullOrEmpty(strFileName))
                        {
                            fileNameList.Add(strFileName);
                        }
                    }
                    readerupdate.Close();
                }
                catch
                { }
                finally
                {
                    if (localConnection != null)
                    {
                        localConnection.Dispose();
                    }
                }
            }

            return fileNameList;
        }

        /// <summary>
        /// Gets the of specified parameters.
        /// </summary>
        /// <param name="strSMID">The SMID.</param>
        /// <returns>Return the one software information</returns>
        public SoftwareInformation GetsoftwareBySMID(string strSMID)
        {
            // Reads the first release row of strSMID whose UpdateFlag is true; rows with
            // UpdateFlag false are ignored. When several rows match, the one SQLite returns first
            // wins. Unlike Getsoftware, no categories, localization or learn data are added. An
            // empty SoftwareInformation is returned when nothing matches or an error occurs.
            lock (_syncRoot)
            {
                SoftwareInformation software = new SoftwareInformation();

                SQLiteConnection localConnection = new SQLiteConnection();
                try
                {
                    SQLiteDataReader reader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTONEITEMBYSMID,
                        new SQLiteParameter(SMID, strSMID),
                         new SQLiteParameter(UPDATEFLAG, true));
                    if (reader.Read())
                    {
                        string strIconPath = string.Empty;
                        SoftwareInformation softItem = new SoftwareInformation
                        {
                            SMID = reader.GetString(0),
                            ReleaseID = reader.GetString(1),
                            OriginalReleaseID = reader.GetString(2),
                            InstalledSize = reader.GetString(3),
                            PathToApplication = reader.GetString(4),
                            Uninstallable = reader.GetBoolean(5),
                            UninstallAppCommand = reader.GetString(6),
                            UninstallRebootShutdown = reader.GetString(7),
                            VersionCheckAfterInstallation = reader.GetString(8),
                            TotalSize = reader.GetString(9),
                            VerificationPath = reader.GetString(10),
                            RebootSetting = reader.GetString(11),
                            Vendor = reader.GetString(12),
                            Recoverable = reader.GetBoolean(13),
                            SetupFile = reader.GetString(14),
                            CommandLineArguments = reader.GetString(15),
                            BasePlus = reader.GetBoolean(16),
                            InstallerType = reader.GetString(17),
                            InstallOrderIndex = reader.GetString(18),
                            ModuleType = reader.GetString(19),
                            Os = reader.GetString(20),
                            PartId = reader.GetString(21),
                            PartType = reader.GetString(22),
                            PathToRelease = reader.GetString(23),
                            Temporary = reader.GetBoolean(24),
                            Icon = reader.GetString(25),
                            Type = reader.GetString(26),
                            Version = reader.GetString(27),
                            READFlag = reader.GetBoolean(28),
                            UpdateFlag = reader.GetBoolean(29),
                            UpdateVersion = reader.GetString(30),
                            InstallOn = reader.GetString(31),
                            HasUpdate = reader.GetBoolean(32),
                            HasLearn = reader.GetBoolean(33),
                            CustomerLabel = reader.GetString(34),
                            Reboot = reader.GetBoolean(35),
                            HideForManageList = reader.GetBoolean(36),
                            ReleaseType = reader.GetString(37),
                            GUIDx86 = reader.GetString(38),
                            GUIDx64 = reader.GetString(39),

                        };

                        software = softItem;
                    }
                    reader.Close();
                }
                catch
                { }
                finally
                {
                    if (localConnection != null)
                    {
                        localConnection.Dispose();
                    }
                }

                return software;
            }
        }

        /// <summary>
        /// Gets the one from database with the specified smid and release type.
        /// </summary>
        /// <param name="strSMID">The SMID.</param>
        /// <param name="keyWords">The key words.</param>
        /// <returns>Return the software info</returns>
        public SoftwareInformation GetsoftwareItemBySMIDReleaseType(string strSMID, string keyWords)
        {
            // Uses the same forty-column mapping as GetsoftwareBySMID, but filters by SMID and by
            // ReleaseType equal to keyWords, with no UpdateFlag condition. ReleaseType is compared
            // as exact text. Returns the first matching row or an empty object, and swallows
            // errors.
            lock (_syncRoot)
            {
                SoftwareInformation software = new SoftwareInformation();

                SQLiteConnection localConnection = new SQLiteConnection();
                try
                {
                    SQLiteDataReader reader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTONEITEMBYSMIDRELEASETYPE,
                        new SQLiteParameter(SMID, strSMID), new SQLiteParameter(RELEASETYPE, keyWords));
                    if (reader.Read())
                    {
                        string strIconPath = string.Empty;
                        SoftwareInformation softItem = new SoftwareInformation
                        {
                            SMID = reader.GetString(0),
                            ReleaseID = reader.GetString(1),
                            OriginalReleaseID = reader.GetString(2),
                            InstalledSize = reader.GetString(3),
                            PathToApplication = reader.GetString(4),
                            Uninstallable = reader.GetBoolean(5),
                            UninstallAppCommand = reader.GetString(6),
                            UninstallRebootShutdown = reader.GetString(7),
                            VersionCheckAfterInstallation = reader.GetString(8),
                            TotalSize = reader.GetString(9),
                            VerificationPath = reader.GetString(10),
                            RebootSetting = reader.GetString(11),
                            Vendor = reader.GetString(12),
                            Recoverable = reader.GetBoolean(13),
                            SetupFile = reader.GetString(14),
                            CommandLineArguments = reader.GetString(15),
                            BasePlus = reader.GetBoolean(16),
                            InstallerType = reader.GetString(17),
                            InstallOrderIndex = reader.GetString(18),
                            ModuleType = reader.GetString(19),
                            Os = reader.GetString(20),
                            PartId = reader.GetString(21),
                            PartType = reader.GetString(22),
                            PathToRelease = reader.GetString(23),
                            Temporary = reader.GetBoolean(24),
                            Icon = reader.GetString(25),
                            Type = reader.GetString(26),
                            Version = reader.GetString(27),
                            READFlag = reader.GetBoolean(28),
                            UpdateFlag = reader.GetBoolean(29),
                            UpdateVersion = reader.GetString(30),
                            InstallOn = reader.GetString(31),
                            HasUpdate = reader.GetBoolean(32),
                            HasLearn = reader.GetBoolean(33),
                            CustomerLabel = reader.GetString(34),
                            Reboot = reader.GetBoolean(35),
                            HideForManageList = reader.GetBoolean(36),
                            ReleaseType = reader.GetString(37),
                            GUIDx86 = reader.GetString(38),
                            GUIDx64 = reader.GetString(39),
                        };

                        software = softItem;
                    }
                    reader.Close();
                }
                catch
                { }
                finally
                {
                    if (localConnection != null)
                    {
                        localConnection.Dispose();
                    }
                }

                return software;
            }
        }

        /// <summary>
        /// Gets the ModularizeSoftware of specified release id
        /// </summary>
        /// <param name="strReleaseId">The release id.</param>
        /// <returns>Return the modularize software</returns>
        public SoftwareInformation GetsoftwareByReleaseID(string strReleaseId)
        {
            // Reads the single row with this ReleaseId and maps all forty columns, without
            // categories or localized text. An empty SoftwareInformation means the id was not
            // found or the read failed; the two cases cannot be told apart.
            lock (_syncRoot)
            {
                SoftwareInformation software = new SoftwareInformation();

                SQLiteConnection localConnection = new SQLiteConnection();
                try
                {
                    SQLiteDataReader reader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTONEITEM,
                        new SQLiteParameter(RELEASEID, strReleaseId));
                    if (reader.Read())
                    {
                        string strIconPath = string.Empty;
                        SoftwareInformation softItem = new SoftwareInformation
                        {
                            SMID = reader.GetString(0),
                            ReleaseID = reader.GetString(1),
                            OriginalReleaseID = reader.GetString(2),
                            InstalledSize = reader.GetString(3),
                            PathToApplication = reader.GetString(4),
                            Uninstallable = reader.GetBoolean(5),
                            UninstallAppCommand = reader.GetString(6),
                            UninstallRebootShutdown = reader.GetString(7),
                            VersionCheckAfterInstallation = reader.GetString(8),
                            TotalSize = reader.GetString(9),
                            VerificationPath = reader.GetString(10),
                            RebootSetting = reader.GetString(11),
                            Vendor = reader.GetString(12),
                            Recoverable = reader.GetBoolean(13),
                            SetupFile = reader.GetString(14),
                            CommandLineArguments = reader.GetString(15),
                            BasePlus = reader.GetBoolean(16),
                            InstallerType = reader.GetString(17),
                            InstallOrderIndex = reader.GetString(18),
                            ModuleType = reader.GetString(19),
                            Os = reader.GetString(20),
                            PartId = reader.GetString(21),
                            PartType = reader.GetString(22),
                            PathToRelease = reader.GetString(23),
                            Temporary = reader.GetBoolean(24),
                            Icon = reader.GetString(25),
                            Type = reader.GetString(26),
                            Version = reader.GetString(27),
                            READFlag = reader.GetBoolean(28),
                            UpdateFlag = reader.GetBoolean(29),
                            UpdateVersion = reader.GetString(30),
                            InstallOn = reader.GetString(31),
                            HasUpdate = reader.GetBoolean(32),
                            HasLearn = reader.GetBoolean(33),
                            CustomerLabel = reader.GetString(34),
                            Reboot = reader.GetBoolean(35),
                            HideForManageList = reader.GetBoolean(36),
                            ReleaseType = reader.GetString(37),
                            GUIDx86 = reader.GetString(38),
                            GUIDx64 = reader.GetString(39),
                        };

                        software = softItem;
                    }
                    reader.Close();
                }
                catch
                { }
                finally
                {
                    if (localConnection != null)
                    {
                        localConnection.Dispose();
                    }
                }

                return software;
            }
        }

        /// <summary>
        /// Gets the ModularizeSoftware list
        /// </summary>
        /// <param name="isLearn">if set to <c>true</c> [is learn].</param>
        /// <param name="culture">The culture.</param>
        /// <param name="cultureForSMDF">The CUL for SMDF.</param>
        /// <param name="regionForSMDF">The region for SMDF.</param>
        public SoftwareInformation[] GetSoftwareList(bool isLearn,
            string culture, string cultureForSMDF, string regionForSMDF)
        {
            // Builds the list shown to users. With isLearn, the query takes every row with
            // READFlag and UpdateFlag true; otherwise it also requires HideForManageList false.
            // Each row with an SMID then gets categories, localized category names, a main
            // category, a localized name and summary, and learn file paths. isLearn further
            // reduces the result to items that have a learn file row. Errors stop the work but
            // still return the items gathered.
            lock (_syncRoot)
            {
                List<SoftwareInformation> listSoftware = new List<SoftwareInformation>();
                List<SoftwareInformation> learnSoftware = new List<SoftwareInformation>();

                SQLiteConnection localConnection = new SQLiteConnection();
                try
                {
                    SQLiteDataReader reader = null;

                    if (isLearn)
                    {
                        reader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTLEARN,
                        new SQLiteParameter(READFLAG, true),
                        new SQLiteParameter(UPDATEFLAG, true));
                    }
                    else
                    {
                        reader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTALL,
                        new SQLiteParameter(READFLAG, true),
                        new SQLiteParameter(HIDEFORMANAGELIST, false),
                        new SQLiteParameter(UPDATEFLAG, true));
                    }

                    // The fallback language depends only on the region, so it is computed once for
                    // all rows: en_GB for EU, en_US for US, and en_int for AP, JP, CN or any other
                    // value.
                    string defaultLocalizationParameter = this.SetDefaultLocalizationParameter(regionForSMDF); //The default localization parameter

                    // All main rows are read and the reader is closed before the per-item queries
                    // start, so this method never keeps two readers open.
                    while (reader.Read())
                    {
                        SoftwareInformation softItem = new SoftwareInformation
                        {
                            SMID = reader.GetString(0),
                            ReleaseID = reader.GetString(1),
                            OriginalReleaseID = reader.GetString(2),
                            InstalledSize = reader.GetString(3),
                            PathToApplication = reader.GetString(4),
                            Uninstallable = reader.GetBoolean(5),
                            UninstallAppCommand = reader.GetString(6),
                            UninstallRebootShutdown = reader.GetString(7),
                            VersionCheckAfterInstallation = reader.GetString(8),
                            TotalSize = reader.GetString(9),
                            VerificationPath = reader.GetString(10),
                            RebootSetting = reader.GetString(11),
                            Vendor = reader.GetString(12),
                            Recoverable = reader.GetBoolean(13),
                            SetupFile = reader.GetString(14),
                            CommandLineArguments = reader.GetString(15),
                            BasePlus = reader.GetBoolean(16),
                            InstallerType = reader.GetString(17),
                            InstallOrderIndex = reader.GetString(18),
                            ModuleType = reader.GetString(19),
                            Os = reader.GetString(20),
                            PartId = reader.GetString(21),
                            PartType = reader.GetString(22),
                            PathToRelease = reader.GetString(23),
                            Temporary = reader.GetBoolean(24),
                            Icon = reader.GetString(25),
                            Type = reader.GetString(26),
                            Version = reader.GetString(27),
                            READFlag = reader.GetBoolean(28),
                            UpdateFlag = reader.GetBoolean(29),
                            UpdateVersion = reader.GetString(30),
                            InstallOn = reader.GetString(31),
                            HasUpdate = reader.GetBoolean(32),
                            HasLearn = reader.GetBoolean(33),
                            CustomerLabel = reader.GetString(34),
                            Reboot = reader.GetBoolean(35),
                            HideForManageList = reader.GetBoolean(36),
                            ReleaseType = reader.GetString(37),
                            GUIDx86 = reader.GetString(38),
                            GUIDx64 = reader.GetString(39),
                        };

                        // Rows with an empty SMID are dropped, because every later step looks data
                        // up by SMID.
                        if (!string.IsNullOrEmpty(softItem.SMID))
                        {
                            listSoftware.Add(softItem);
                        }
                    }
                    reader.Close();

                    // Items are changed in place, so the same objects appear in listSoftware and,
                    // when they have learn files, in learnSoftware.
                    foreach (SoftwareInformation item in listSoftware)
                    {
                        //category information
                        SQLiteDataReader cateReader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTFORCATEGORY,
                                                              new SQLiteParameter(SMID, item.SMID));
                        List<SoftwareCategory> listCategoryInfo = new List<SoftwareCategory>();
                        while (cateReader.Read())
                        {
                            SoftwareCategory category = new SoftwareCategory
                            {
                                SMID = cateReader.GetString(0),
                                CategoryID = cateReader.GetString(1),
                                MainCategoryID = cateReader.GetString(2),
                            };

                            listCategoryInfo.Add(category);
                        }
                        cateReader.Close();

                        // GetLocalizedCategoryNames fills CategoryName from the column named by
                        // culture. It takes no lock itself and relies on the lock already held
                        // here.
                        this.GetLocalizedCategoryNames(listCategoryInfo, culture);

                        item.CategoryInfo = listCategoryInfo.ToArray();

                        //MainCategory Mapping
                        LearnCategory mainCate = new LearnCategory();
                        List<LearnCategory> subCateList = new List<LearnCategory>();
                        int idItem = 0;
                        foreach (SoftwareCategory categoryItem in item.CategoryInfo)
                        {
                            // Here a row is the main category when its id is not "0" and its
                            // MainCategoryID is null or empty; all other rows become sub
                            // categories. For example, rows (3, "") and (7, "3") give main 3 and
                            // sub 7. This differs from Getsoftware, which requires MainCategoryID
                            // "0". mainCate is one object per item, so the last qualifying row
                            // wins.
                            if (!string.Equals(categoryItem.CategoryID, idItem.ToString()) && (String.IsNullOrEmpty(categoryItem.MainCategoryID)))
                            {
                                mainCate.CategoryId = categoryItem.CategoryID;
                                mainCate.CategoryName = categoryItem.CategoryName;
                                mainCate.SMID = item.SMID;
                                item.MainCategory = mainCate;
                            }
                            else
                            {
                                LearnCategory subCate = new LearnCategory();
                                subCate.CategoryId = categoryItem.CategoryID;
                                subCate.CategoryName = categoryItem.CategoryName;
                                subCate.SMID = item.SMID;
                                subCateList.Add(subCate);
                            }
                        }
                        item.SubCategoryArray = subCateList.ToArray();
                        // A software with no category row gets a single category named "Unknown"
                        // with empty ids. That category becomes both MainCategory and the only
                        // CategoryInfo entry, while SubCategoryArray stays empty.
                        if (item.CategoryInfo.Length == 0)
                        {
                            List<SoftwareCategory> subCate = new List<SoftwareCategory>();
                            SoftwareCategory unKnownCate  = new SoftwareCategory();
                            unKnownCate.CategoryName = "Unknown";
                            unKnownCate.CategoryID = String.Empty; ;
                            unKnownCate.MainCategoryID = String.Empty; ;
                            unKnownCate.SMID = item.SMID;
                            subCate.Add(unKnownCate);
                            // CategoryID is String.Empty here, so the main category id is empty as
                            // well.
                            mainCate.CategoryId = unKnownCate.CategoryID.ToString();
                            mainCate.CategoryName = unKnownCate.CategoryName;
                            mainCate.SMID = item.SMID;
                            item.MainCategory = mainCate;
                            item.CategoryInfo = subCate.ToArray();
                        }

                        //learn information

                        SoftwareLearnFile tmplearnFiles = GetLearnContentsPath(item.SMID, culture);
                        // Learn paths are first looked up in the user's culture. When that row is
                        // missing, PathContent is unset, File.Exists returns false for it, and the
                        // lookup is retried with en_US. The retry also happens when the row exists
                        // but its content file is not on disk, and the en_US result is then used
                        // even if it too is empty.
                        if (!File.Exists(tmplearnFiles.PathContent))
                        {
                            tmplearnFiles = GetLearnContentsPath(item.SMID, EN_US);
                        }

                        //localization information
                        this.GetLocalizedNameAndSummary(regionForSMDF, item, cultureForSMDF, defaultLocalizationParameter);

                        //learn information
                        if (!string.IsNullOrEmpty(tmplearnFiles.SMID))
                        {
                            // An item counts as having learn content only when a learn row was
                            // found for its culture or for en_US. HasLearn is forced to true here
                            // whatever the stored column said, while items without a row keep the
                            // stored value.
                            item.HasLearn = true;
                            item.PathLearnXML = tmplearnFiles.PathLearnXML;
                            item.PathLongDesCription = tmplearnFiles.PathContent;
                            item.PathMovie = tmplearnFiles.PathMovie;
                            item.PathBackgroundImage = tmplearnFiles.PathBackground;
                            learnSoftware.Add(item);
                        }
                    }

                    // Only in learn mode is the result replaced by the items that gained learn
                    // paths. Otherwise every enriched item is returned.
                    if (isLearn)
                    {
                        listSoftware = learnSoftware;
                    }
                }
                catch
                {
                    // The catch repeats the learn-mode swap, so a failure partway through still
                    // returns the learn items collected before it.
                    if (isLearn)
                    {
                        listSoftware = learnSoftware;
                    }
                }
                finally
                {
                    if (localConnection != null)
                    {
                        localConnection.Dispose();
                    }
                }
                return listSoftware.ToArray();
            }
        }

        /// <summary>
        /// Gets the localized name and summary.
        /// </summary>
        /// <param name="regionForSMDF">The region for SMDF.</param>
        /// <param name="soft">The software infomation.</param>
        /// <param name="cultureForSMDF">The CUL for SMDF.</param>
        /// <param name="defaultLocalizationParameter">The default localization parameter.</param>
        private void GetLocalizedNameAndSummary(string regionForSMDF, SoftwareInformation soft, string cultureForSMDF, string defaultLocalizationParameter)
        {
            // Chooses an item's name and summary from its own culture, falling back to the region
            // default for each field separately. For example, if the en_int row has Name "Tool"
            // and an empty Summary, Name stays "Tool" and Summary comes from the default
            // language's row. If the default row is also missing, Summary becomes an empty string.
            string strName = string.Empty;
            string strSummary = string.Empty;
            this.GetLocalizationNameSummary(ref strName, ref strSummary, soft.ReleaseID, cultureForSMDF, regionForSMDF);

            string defaultName = string.Empty;
            string defaultSummary = string.Empty;
            // The default lookup runs only when at least one of the two values is missing, which
            // saves a second query when both are present.
            if (string.IsNullOrEmpty(strName) || string.IsNullOrEmpty(strSummary))
            {
                this.GetLocalizationNameSummary(ref defaultName, ref defaultSummary, soft.ReleaseID, defaultLocalizationParameter, regionForSMDF);
            }

            soft.Name = string.IsNullOrEmpty(strName) ? defaultName : strName;
            soft.Summary = string.IsNullOrEmpty(strSummary) ? defaultSummary : strSummary;
        }

        /// <summary>
        /// Gets the localized category.
        /// </summary>
        /// <param name="listCategoryInfo">The list category information.</param>
        /// <param name="culture">The culture.</param>
        private void GetLocalizedCategoryNames(List<SoftwareCategory> listCategoryInfo, string culture)
        {
            // Fills CategoryName on each category from the localization column named by culture,
            // and leaves it unchanged when the category id has no row. There is no lock or catch
            // here, so the caller holds _syncRoot and handles failures, as GetSoftwareList does.
            SQLiteParameter[] cateParameter = new SQLiteParameter[1];

            // The SQL text is built once per call, with the column quoted, and reused for every
            // category id.
            string cateColumn = string.Format(SQLCOMMANDSELECTCATEGORYLOCALIZATION, QuoteIdentifier(culture));
            foreach (SoftwareCategory categoryItem in listCategoryInfo)
            {
                cateParameter[0] = new SQLiteParameter(CATEGORYID, categoryItem.CategoryID);
                SQLiteDataReader categoryReader = SQLiteHelper.ExecuteReader(cateColumn, cateParameter);
                if (categoryReader.Read())
                {
                    categoryItem.CategoryName = categoryReader.GetString(0);
                }
                categoryReader.Close();
            }
        }

        /// <summary>
        /// Quotes a column name so that it is used as an identifier only.
        /// </summary>
        /// <param name="name">The column name.</param>
        /// <returns>Return the quoted column name.</returns>
        private static string QuoteIdentifier(string name)
        {
            // Wraps the name in square brackets, which SQLite reads as identifier quotes, and
            // doubles any closing bracket inside. For example, en_US becomes [en_US] and a]b
            // becomes [a]]b]. null becomes [], which names no column, so the query fails instead
            // of selecting a different column.
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Gets the learn contents path.
        /// </summary>
        /// <param name="strSMID">The software id.</param>
        /// <param name="strCul">The string cul.</param>
        /// <returns>Return the software learn file information</returns>
        private SoftwareLearnFile GetLearnContentsPath(string strSMID, string strCul)
        {
            // Returns the first learn file row for this SMID and language, or a SoftwareLearnFile
            // with default fields when there is none. Callers tell the cases apart by testing SMID
            // or PathContent. There is no lock or catch here, so the caller provides both.
            SoftwareLearnFile softwareLearnFile = new SoftwareLearnFile();
            SQLiteDataReader reader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTLEARNFILES,
                                                                 new SQLiteParameter(SMID, strSMID),
                                                                 new SQLiteParameter(LANGUAGE, strCul));
            if (reader.Read())
            {
                // Ordinals 0 to 5 follow the SoftwareLearnFiles columns: SMID, Language,
                // PathLearnXML, PathContent, PathBackground, PathMovie.
                softwareLearnFile.SMID = reader.GetString(0);
                softwareLearnFile.Language = reader.GetString(1);
                softwareLearnFile.PathLearnXML = reader.GetString(2);
                softwareLearnFile.PathContent = reader.GetString(3);
                softwareLearnFile.PathBackground = reader.GetString(4);
                softwareLearnFile.PathMovie = reader.GetString(5);
            }
            reader.Close();

            return softwareLearnFile;
        }

        /// <summary>
        /// Set Default Localization Parameter
        /// </summary>
        /// <param name="strRegion">The string region.</param>
        /// <returns>Return the name of localization</returns>
        private string SetDefaultLocalizationParameter(string strRegion)
        {
            // Maps a region code to the language used when a release has no name or summary in the
            // requested culture. AP, JP and CN share en_int, EU maps to en_GB and US to en_US. Any
            // other code, null included, falls to en_int. The match is exact and case-sensitive,
            // so "eu" also gives en_int.
            string defaultLocalization = string.Empty;
            switch (strRegion)
            {
                case AP:
                case JP:
                case CN:
                    {
                        defaultLocalization = EN_INT;
                        break;
                    }

                case EU:
                    {
                        defaultLocalization = EN_GB;
                        break;
                    }

                case US:
                    {
                        defaultLocalization = EN_US;
                        break;
                    }

                default:
                    {
                        defaultLocalization = EN_INT;
                        break;
                    }
            }

            return defaultLocalization;
        }

        /// <summary>
        /// Gets the localization name summary.
        /// </summary>
        /// <param name="strName">The string nmae.</param>
        /// <param name="strSummary">The string summary.</param>
        /// <param name="strReleaseID">The string release ID.</param>
        /// <param name="strCulForSMDF">The string cul for SMDF.</param>
        /// <param name="strRegion">The string region.</param>
        private void GetLocalizationNameSummary(ref string strName,
                                                 ref string strSummary,
                                                 string strReleaseID,
                                                 string strCulForSMDF,
                                                 string strRegion)
        {
            // Reads Name and Summary for one release and language into the ref arguments. When no
            // row exists they keep the values passed in, which is how GetLocalizedNameAndSummary
            // detects a miss by seeing empty strings. There is no lock or catch here.
            SQLiteParameter[] parameter = new SQLiteParameter[2];
            parameter[0] = new SQLiteParameter(RELEASEID, strReleaseID);

            // Check for the AP, The default is en_US, but Current SMDF is en_int
            if (string.Equals(strRegion, AP))
            {
                if (string.Equals(strCulForSMDF, EN_US))
                {
                    strCulForSMDF = EN_INT;
                }

                if (string.Equals(strCulForSMDF, FR_FR))
                {
                    strCulForSMDF = FR_INT;
                }
            }

            // The remapped value is bound, so for region AP both the requested culture and the
            // en_int default go through the same mapping; en_int itself is left unchanged.
            parameter[1] = new SQLiteParameter(LANGUAGE, strCulForSMDF);

            SQLiteDataReader localReader = SQLiteHelper
                .ExecuteReader(SQLCOMMANDSELECTLOCALIZATION, parameter);

            if (localReader.Read())
            {
                strName = localReader.GetString(3);
                strSummary = localReader.GetString(4);
            }

            localReader.Close();
        }

        /// <summary>
        /// Gets the ModularizeSoftware list
        /// </summary>
        /// <param name="flag">Whether get all the software</param>
        /// <returns>Return the list of software</returns>
        public SoftwareInformation[] GetSoftwareList(bool flag)
        {
            // Returns the stored rows with READFlag and UpdateFlag both true, without categories,
            // localization or learn data. flag true keeps every such row, and flag false drops
            // rows whose SMID is empty. An error ends the read and returns the rows gathered
            // before it.
            lock (_syncRoot)
            {
                List<SoftwareInformation> listSoftware = new List<SoftwareInformation>();

                SQLiteConnection localConnection = new SQLiteConnection();

                try
                {
                    SQLiteDataReader reader = null;

                    reader = SQLiteHelper.ExecuteReader(SQLCOMMANDSELECTLEARN,
                        new SQLiteParameter(READFLAG, true),
                        new SQLiteParameter(UPDATEFLAG, true));

                    while (reader.Read())
                    {
                        SoftwareInformation softItem = new SoftwareInformation
                        {
                            SMID = reader.GetString(0),
                            ReleaseID = reader.GetString(1),
                            OriginalReleaseID = reader.GetString(2),
                            InstalledSize = reader.GetString(3),
                            PathToApplication = reader.GetString(4),
                            Uninstallable = reader.GetBoolean(5),
                            UninstallAppCommand = reader.GetString(6),
                            UninstallRebootShutdown = reader.GetString(7),
                            VersionCheckAfterInstallation = reader.GetString(8),
                            TotalSize = reader.GetString(9),
                            VerificationPath = reader.GetString(10),
                            RebootSetting = reader.GetString(11),
                            Vendor = reader.GetString(12),
                            Recoverable = reader.GetBoolean(13),
                            SetupFile = reader.GetString(14),
                            CommandLineArguments = reader.GetString(15),
                            BasePlus = reader.GetBoolean(16),
                            InstallerType = reader.GetString(17),
                            InstallOrderIndex = reader.GetString(18),
                            ModuleType = reader.GetString(19),
                            Os = reader.GetString(20),
                            PartId = reader.GetString(21),
                            PartType = reader.GetString(22),
                            PathToRelease = reader.GetString(23),
                            Temporary = reader.GetBoolean(24),
                            Icon = reader.GetString(25),
                            Type = reader.GetString(26),
                            Version = reader.GetString(27),
                            READFlag = reader.GetBoolean(28),
                            UpdateFlag = reader.GetBoolean(29),
                            UpdateVersion = reader.GetString(30),
                            InstallOn = reader.GetString(31),
                            HasUpdate = reader.GetBoolean(32),
                            HasLearn = reader.GetBoolean(33),
                            CustomerLabel = reader.GetString(34),
                            Reboot = reader.GetBoolean(35),
                            HideForManageList = reader.GetBoolean(36),
                            ReleaseType = reader.GetString(37),
                            GUIDx86 = reader.GetString(38),
                            GUIDx64 = reader.GetString(39),
                        };

                        if (flag)
                        {
                            listSoftware.Add(softItem);
                        }
                        else
                        {
                            // flag false applies the same empty-SMID filter that the four-argument
                            // GetSoftwareList always applies.
                            if (!string.IsNullOrEmpty(softItem.SMID))
                            {
                                listSoftware.Add(softItem);
                            }
                        }
                    }
                    reader.Close();
                }
                catch
                { }
                finally
                {
                    if (localConnection != null)
                    {
                        localConnection.Dispose();
                    }
                }

                return listSoftware.ToArray();
            }
        }

        /// <summary>
        /// Deletes the localization data.
        /// </summary>
        /// <param name="strReleaseId">The release id.</param>
        public void DeleteLocalizationData(string strReleaseId)
        {
            // Removes the name and summary rows of this release in every language at once.
            SQLiteHelper.ExecuteNonQuery(SQLCOMMANDDELETELOCALIZATION, new SQLiteParameter(RELEASEID, strReleaseId));
        }

        /// <summary>
        /// Deletes the learn file.
        /// </summary>
        /// <param name="softwareLearnFile">The software learn file.</param>
        public void DeleteLearnFile(SoftwareLearnFile softwareLearnFile)
        {
            // Deletes every learn file row of the SMID in all languages, whatever Language is set
            // on the argument; only SMID is read from it. There is no catch, so failures reach the
            // caller.
            lock (_syncRoot)
            {
                SQLiteHelper.ExecuteNonQuery(SQLCOMMANDDELETELEARNFILES, new SQLiteParameter(SMID, softwareLearnFile.SMID));
            }
        }

        /// <summary>
        /// Deletes the SMDF update recorder.
        /// </summary>
        /// <param name="strSMID">The software id.</param>
        public void DeleteSMDFUpdateRecorder(string strSMID)
        {
            // Removes the recorder row of this SMID, after which GetSMDFUpdateRecorder returns an
            // empty string for it.
            lock (_syncRoot)
            {
                SQLiteHelper.ExecuteNonQuery(SQLCOMMANDDELETEUPDATERECORDER, new SQLiteParameter(SMID, strSMID));
            }
        }

        /// <summary>
        /// Deletes the specified software information.
        /// </summary>
        /// <param name="softwareItem">The software item need to delete.</param>
        /// <returns>Return the delete result.</returns>
        public bool DeleteSofteware(SoftwareInformation softwareItem)
        {
            // Removes the release row by ReleaseId, then all category rows of its SMID. Category
            // rows are stored per SMID, not per release, so other releases of the same software
            // lose their categories too. Localization, learn files and the recorder row stay;
            // DeleteLocalizationData, DeleteLearnFile and DeleteSMDFUpdateRecorder remove those.
            lock (_syncRoot)
            {
                bool isSuccess = false;

                try
                {
                    // If the first delete throws, the category delete is not attempted and false
                    // is returned. true means both statements ran, not that a row was found.
                    SQLiteHelper.ExecuteNonQuery(SQLCOMMANDDELETE, new SQLiteParameter(RELEASEID, softwareItem.ReleaseID));
                    SQLiteHelper.ExecuteNonQuery(SQLCOMMANDDELETECATEGORY, new SQLiteParameter(SMID, softwareItem.SMID));
                    isSuccess = true;
                }
                catch
                {
                    isSuccess = false;
                }

                return isSuccess;
            }
        }

        /// <summary>
        /// Deletes the category information.
        /// </summary>
        /// <param name="strSMID">The software id.</param>
        /// <returns>Return the delete result.</returns>
        public bool DeleteCategoryInfo(string strSMID)
        {
            // Deletes all category links of the SMID and leaves release rows and localized
            // category names in place. true means the statement ran, even when there was nothing
            // to delete.
            lock (_syncRoot)
            {
                bool isSuccess = false;

                try
                {
                    SQLiteHelper.ExecuteNonQuery(SQLCOMMANDDELETECATEGORY, new SQLiteParameter(SMID, strSMID));
                    isSuccess = true;
                }
                catch
                {
                    isSuccess = false;
                }

                return isSuccess;
            }
        }

        /// <summary>
        /// Adds the sqlite parameter.
        /// </summary>
        /// <param name="softwareItem">The software item.</param>
        /// <returns>thr parameter result</returns>
        private SQLiteParameter[] AddSqliteParameter(SoftwareInformation softwareItem)
        {
            // Turns one SoftwareInformation into forty named parameters, one per column of
            // SoftwareInformationTable, for SQLCOMMANDINSERT, SQLCOMMANDUPDATESOFTWAREINFORMATION
            // and SQL_UPDATE_SOFTWARE_INFO_BY_SMID. Placeholders bind by name, so the order here
            // need not match the SQL, but every placeholder needs a parameter of the same name. A
            // null item gives an empty array.
            List<SQLiteParameter> sqlParameter = new List<SQLiteParameter>();

            if (softwareItem != null)
            {
                sqlParameter.Add(new SQLiteParameter(SMID, softwareItem.SMID));
                sqlParameter.Add(new SQLiteParameter(RELEASEID, softwareItem.ReleaseID));
                sqlParameter.Add(new SQLiteParameter(ORIGINALRELEASEID, softwareItem.OriginalReleaseID));
                sqlParameter.Add(new SQLiteParameter(INSTALLEDSIZE, softwareItem.InstalledSize));
                sqlParameter.Add(new SQLiteParameter(PATHTOAPPLICATION, softwareItem.PathToApplication));
                // Uninstallable is the first boolean column. These values are passed as booleans
                // and read back with GetBoolean at ordinals 5, 13, 16, 24, 28, 29, 32, 33, 35 and
                // 36.
                sqlParameter.Add(new SQLiteParameter(UNINSTALLABLE, softwareItem.Uninstallable));
                // The UninstallCommand column is filled from the UninstallAppCommand property, the
                // same pair the readers map back at ordinal 6.
                sqlParameter.Add(new SQLiteParameter(UNINSTALLCOMMAND, softwareItem.UninstallAppCommand));
                sqlParameter.Add(new SQLiteParameter(UNINSTALLREBOOTSHUTDOWN, softwareItem.UninstallRebootShutdown));
                sqlParameter.Add(new SQLiteParameter(VERSIONCHECKAFTERINSTALLATION, softwareItem.VersionCheckAfterInstallation));
                sqlParameter.Add(new SQLiteParameter(TOTALSIZE, softwareItem.TotalSize));
                sqlParameter.Add(new SQLiteParameter(VERIFICATIONPATH, softwareItem.VerificationPath));
                sqlParameter.Add(new SQLiteParameter(REBOOTSETTING, softwareItem.RebootSetting));
                sqlParameter.Add(new SQLiteParameter(VENDOR, softwareItem.Vendor));
                sqlParameter.Add(new SQLiteParameter(RECOVERABLE, softwareItem.Recoverable));
                sqlParameter.Add(new SQLiteParameter(SETUPFILE, softwareItem.SetupFile));
                sqlParameter.Add(new SQLiteParameter(COMMANDLINEARGUMENTS, softwareItem.CommandLineArguments));
                sqlParameter.Add(new SQLiteParameter(BASEPLUS, softwareItem.BasePlus));
                sqlParameter.Add(new SQLiteParameter(INSTALLERTYPE, softwareItem.InstallerType));
                sqlParameter.Add(new SQLiteParameter(INSTALLORDERINDEX, softwareItem.InstallOrderIndex));
                sqlParameter.Add(new SQLiteParameter(MODULETYPE, softwareItem.ModuleType));
                sqlParameter.Add(new SQLiteParameter(OS, softwareItem.Os));
                sqlParameter.Add(new SQLiteParameter(PARTID, softwareItem.PartId));
                sqlParameter.Add(new SQLiteParameter(PARTTYPE, softwareItem.PartType));
                sqlParameter.Add(new SQLiteParameter(PATHTORELEASE, softwareItem.PathToRelease));
                sqlParameter.Add(new SQLiteParameter(TEMPORARY, softwareItem.Temporary));
                sqlParameter.Add(new SQLiteParameter(ICON, softwareItem.Icon));
                sqlParameter.Add(new SQLiteParameter(TYPE, softwareItem.Type));
                sqlParameter.Add(new SQLiteParameter(VERSION, softwareItem.Version));
                sqlParameter.Add(new SQLiteParameter(READFLAG, softwareItem.READFlag));
                sqlParameter.Add(new SQLiteParameter(UPDATEFLAG, softwareItem.UpdateFlag));
                sqlParameter.Add(new SQLiteParameter(UPDATEVERSION, softwareItem.UpdateVersion));
                sqlParameter.Add(new SQLiteParameter(INSTALLON, softwareItem.InstallOn));
                sqlParameter.Add(new SQLiteParameter(HASUPDATE, softwareItem.HasUpdate));
                sqlParameter.Add(new SQLiteParameter(HASLEARN, softwareItem.HasLearn));
                sqlParameter.Add(new SQLiteParameter(CUSTOMERLABEL, softwareItem.CustomerLabel));
                sqlParameter.Add(new SQLiteParameter(REBOOT, softwareItem.Reboot));
                sqlParameter.Add(new SQLiteParameter(HIDEFORMANAGELIST, softwareItem.HideForManageList));
                sqlParameter.Add(new SQLiteParameter(RELEASETYPE, softwareItem.ReleaseType));
                sqlParameter.Add(new SQLiteParameter(GUIDX86, softwareItem.GUIDx86));
                sqlParameter.Add(new SQLiteParameter(GUIDX64, softwareItem.GUIDx64));
            }

            return sqlParameter.ToArray();
        }

        /// <summary>
        /// Add value for the SoftwareCategoryLocalization
        /// </summary>		
        /// <param name="softwareLocationInfo">The software location info.</param>
        /// <param name="bFlag">if set to <c>true</c> [b flag].</param>
        /// <returns>Return the SQLiteParameter</returns>
        private SQLiteParameter[] AddSqliteParameterforLocal(SoftwareLocationInfo softwareLocationInfo, bool bFlag)
        {
            // Builds the parameters for one row of category names: a key parameter followed by 27
            // language values. bFlag true names the key SMID and false names it CategoryId.
            // InsertLocalizedCategory passes false, since SoftwareCategoryLocalization is keyed by
            // CategoryId. A null argument gives an empty array.
            List<SQLiteParameter> sqlParameter = new List<SQLiteParameter>();
            if (softwareLocationInfo != null)
            {
                if (bFlag)
                {
                    sqlParameter.Add(new SQLiteParameter(SMID, softwareLocationInfo.SMID));
                }
                else
                {
                    sqlParameter.Add(new SQLiteParameter(CATEGORYID, softwareLocationInfo.Categroyid));
                }

                // The language parameters follow the column order of SoftwareCategoryLocalization,
                // and each constant is both the column name and the placeholder name. A new
                // language therefore needs a column in the CREATE text, placeholders in the INSERT
                // and UPDATE, and a line here.
                sqlParameter.Add(new SQLiteParameter(CNS_CN, softwareLocationInfo.cns_CN));
                sqlParameter.Add(new SQLiteParameter(CNT_TW, softwareLocationInfo.cnt_TW));
                sqlParameter.Add(new SQLiteParameter(EN_INT, softwareLocationInfo.en_int));
                sqlParameter.Add(new SQLiteParameter(FR_INT, softwareLocationInfo.fr_int));
                sqlParameter.Add(new SQLiteParameter(JA_JP, softwareLocationInfo.ja_JP));
                sqlParameter.Add(new SQLiteParameter(KO_KR, softwareLocationInfo.ko_KR));
                sqlParameter.Add(new SQLiteParameter(DE_DE, softwareLocationInfo.de_DE));
                sqlParameter.Add(new SQLiteParameter(EN_GB, softwareLocationInfo.En_GB));
                sqlParameter.Add(new SQLiteParameter(ES_ES, softwareLocationInfo.es_ES));
                sqlParameter.Add(new SQLiteParameter(FR_FR, softwareLocationInfo.fr_FR));
                sqlParameter.Add(new SQLiteParameter(IT_IT, softwareLocationInfo.it_IT));
                sqlParameter.Add(new SQLiteParameter(NL_NL, softwareLocationInfo.nl_NL));
                sqlParameter.Add(new SQLiteParameter(RU_RU, softwareLocationInfo.ru_RU));
                sqlParameter.Add(new SQLiteParameter(EN_CA, softwareLocationInfo.en_CA));
                sqlParameter.Add(new SQLiteParameter(EN_US, softwareLocationInfo.en_US));
                sqlParameter.Add(new SQLiteParameter(ES_LAT, softwareLocationInfo.es_lat));
                sqlParameter.Add(new SQLiteParameter(FR_CA, softwareLocationInfo.fr_CA));
                sqlParameter.Add(new SQLiteParameter(PT_BR, softwareLocationInfo.pt_BR));
                sqlParameter.Add(new SQLiteParameter(CS, softwareLocationInfo.cs));
                sqlParameter.Add(new SQLiteParameter(EL, softwareLocationInfo.el));
                sqlParameter.Add(new SQLiteParameter(HU, softwareLocationInfo.hu));
                sqlParameter.Add(new SQLiteParameter(PL, softwareLocationInfo.pl));
                sqlParameter.Add(new SQLiteParameter(SK, softwareLocationInfo.sk));
                sqlParameter.Add(new SQLiteParameter(TH, softwareLocationInfo.th));
                sqlParameter.Add(new SQLiteParameter(BG, softwareLocationInfo.bg));
                sqlParameter.Add(new SQLiteParameter(RO, softwareLocationInfo.ro));
                sqlParameter.Add(new SQLiteParameter(TR, softwareLocationInfo.tr));
            }

            return sqlParameter.ToArray();
        }
    }
}
