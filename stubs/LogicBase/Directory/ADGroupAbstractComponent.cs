// Stand-in for the workflow engine's SDK: the base of the Active Directory group components (directory connection, output and error variables).
using System.DirectoryServices.AccountManagement;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;

namespace LogicBase.Components.ActiveDirectory
{
    /// <summary>Which properties a directory component shows.</summary>
    public enum ComponentProperties
    {
        OutputVariableName,
    }

    /// <summary>A multi-path component that reads groups of a domain (Domain: its name, empty for the default domain).</summary>
    public abstract class ADGroupAbstractComponent : AbstractMultiPathProcessComponent
    {
        private VariableOrValueDataType domain = new VariableOrValueDataType(typeof(string), "");
        private string outputVariableName = "Groups";
        private string errorMessageName = "ErrorMessage";

        protected virtual ComponentProperties PropertiesToShow
        {
            get { return ComponentProperties.OutputVariableName; }
        }

        protected virtual bool ShowSearchType
        {
            get { return false; }
        }

        [VariableType(typeof(string))]
        public VariableOrValueDataType Domain
        {
            get { return domain; }
            set { domain = value; }
        }

        public virtual string OutputVariableName
        {
            get { return outputVariableName; }
            set { outputVariableName = value; }
        }

        public string ErrorMessageName
        {
            get { return errorMessageName; }
            set { errorMessageName = value; }
        }

        protected PrincipalContext CreateContext(IData data)
        {
            return new PrincipalContext(domain.GetString(data));
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_domain", domain);
            stream.AddValue("_outputVariableName", outputVariableName);
            stream.AddValue("_errorMessageName", errorMessageName);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            domain = stream.GetValue<VariableOrValueDataType>("_domain");
            outputVariableName = stream.GetString("_outputVariableName");
            errorMessageName = stream.GetString("_errorMessageName");
        }
    }
}
