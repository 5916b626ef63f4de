// Stand-in for the workflow engine's SDK: the property-page join attribute under its LogicBase.Framework.PropertyEditing name.
namespace LogicBase.Framework.PropertyEditing
{
    /// <summary>The same attribute as LogicBase.Core.PropertySheets.PropertyPageJoin.</summary>
    public class PropertyPageJoinAttribute : LogicBase.Core.PropertySheets.PropertyPageJoinAttribute
    {
        public PropertyPageJoinAttribute(string page, params string[] categories)
            : base(page, categories)
        {
        }
    }
}
