// Stand-in for the host's Biml task items (Ixvatro.Languages.Biml.Task), which are not here:
// only the properties and enum values that the surface sets.
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Languages.Biml.Task
{
    /// <summary>
    /// Task item classes that each pass their parent item to AstNode's constructor and hold plain
    /// auto-properties, which, unlike Name, raise no PropertyChanged when set; each enum here
    /// defines a single value, which is also its default.
    /// </summary>
    public class AstMergeTaskNode : AstNode
    {
        public AstMergeTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public MergeColumnUsage UnspecifiedColumnDefaultUsageType { get; set; }
    }

    public class AstFileSystemTaskNode : AstNode
    {
        public AstFileSystemTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public FileSystemTaskOperation Operation { get; set; }
    }

    public class AstFtpTaskNode : AstNode
    {
        public AstFtpTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public FtpTaskOperation Operation { get; set; }
    }

    public class AstXmlTaskNode : AstNode
    {
        public AstXmlTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public XmlTaskOperationType OperationType { get; set; }
    }

    public class AstTransferLoginsTaskNode : AstNode
    {
        public AstTransferLoginsTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public TransferLoginsTaskLoginsToTransfer LoginsToTransfer { get; set; }
    }

    public class AstBackupDatabaseTaskNode : AstNode
    {
        public AstBackupDatabaseTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public BackupDatabaseTaskBackupAction BackupAction { get; set; }
        public MaintenancePlanDatabaseSelectionMode DatabaseSelectionMode { get; set; }
    }

    public class AstCheckDatabaseIntegrityTaskNode : AstNode
    {
        public AstCheckDatabaseIntegrityTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public MaintenancePlanDatabaseSelectionMode DatabaseSelectionMode { get; set; }
    }

    public class AstReorganizeIndexTaskNode : AstNode
    {
        public AstReorganizeIndexTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public MaintenancePlanObjectSelectionMode ObjectSelectionMode { get; set; }
        public MaintenancePlanDatabaseSelectionMode DatabaseSelectionMode { get; set; }
    }

    public class AstRebuildIndexTaskNode : AstNode
    {
        public AstRebuildIndexTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public MaintenancePlanDatabaseSelectionMode DatabaseSelectionMode { get; set; }
        public MaintenancePlanObjectSelectionMode ObjectSelectionMode { get; set; }
    }

    public class AstUpdateStatisticsTaskNode : AstNode
    {
        public AstUpdateStatisticsTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public MaintenancePlanObjectSelectionMode ObjectSelectionMode { get; set; }
        public MaintenancePlanDatabaseSelectionMode DatabaseSelectionMode { get; set; }
    }

    public class AstShrinkDatabaseTaskNode : AstNode
    {
        public AstShrinkDatabaseTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public MaintenancePlanDatabaseSelectionMode DatabaseSelectionMode { get; set; }
    }

    public class AstScriptTaskNode : AstNode
    {
        public AstScriptTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public string ProjectCoreName { get; set; }
    }

    public enum MergeColumnUsage
    {
        Unspecified
    }

    public enum FileSystemTaskOperation
    {
        CopyFileNoOverwrite
    }

    public enum FtpTaskOperation
    {
        None
    }

    public enum XmlTaskOperationType
    {
        Unknown
    }

    public enum TransferLoginsTaskLoginsToTransfer
    {
        AllLogins
    }

    public enum BackupDatabaseTaskBackupAction
    {
        Database
    }

    public enum MaintenancePlanDatabaseSelectionMode
    {
        AllDatabases
    }

    public enum MaintenancePlanObjectSelectionMode
    {
        All
    }
}
