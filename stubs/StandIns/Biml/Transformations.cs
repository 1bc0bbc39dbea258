// Stand-in for the host's Biml dataflow items (Ixvatro.Languages.Biml.Transformation, .Source and
// .Transformation.Destination), which are not here: only the properties and enum values that the
// surface sets.
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Languages.Biml.Transformation
{
    public abstract class AstTransformationNode : AstNode
    {
        protected AstTransformationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }
    }

    /// <summary>
    /// A transformation with exactly one input.
    /// </summary>
    public abstract class AstSingleInTransformationNode : AstTransformationNode
    {
        protected AstSingleInTransformationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }
    }

    /// <summary>
    /// A transformation joining exactly two inputs.
    /// </summary>
    public class AstMergeJoinNode : AstTransformationNode
    {
        public AstMergeJoinNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public MergeJoinTransformJoinType JoinType { get; set; }
    }

    public class AstScriptComponentTransformationNode : AstSingleInTransformationNode
    {
        public AstScriptComponentTransformationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public string ProjectCoreName { get; set; }
    }

    public enum MergeJoinTransformJoinType
    {
        Inner
    }
}

namespace Ixvatro.Languages.Biml.Source
{
    using Ixvatro.Languages.Biml.Transformation;

    public class AstScriptComponentSourceNode : AstTransformationNode
    {
        public AstScriptComponentSourceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public string ProjectCoreName { get; set; }
    }
}

namespace Ixvatro.Languages.Biml.Transformation.Destination
{
    public class AstScriptComponentDestinationNode : AstSingleInTransformationNode
    {
        public AstScriptComponentDestinationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        public string ProjectCoreName { get; set; }
    }
}
