/*
 * Four workflow components that each resolve an SLA object from the workflow data and act on it.
 * The SLA input can be bound to a variable or a static value, chosen through a usage-mode
 * property. GetLateDateForSLAByLevel, GetLateDateForSLA and GetComplianceForSLA store a result (a
 * late date for a named level, the overall late date, or the compliance value) under the variable
 * named by ResultVariableName, then leave on the "Done" path. GetComplianceRuleBySLA stores
 * nothing; it leaves on the path whose name matches the SLA's compliance enum member. All four
 * share one pattern: setters recheck validity, RunValidation reports empty inputs by usage mode,
 * stream methods persist fields by key, and Run logs any exception message before rethrowing it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;
using SD.DataTypesCore.Data;
using SD.DataTypesCore.Data.Incident;

namespace SD.Components.SLAComponents
{
    #region GetLateDateForSLAByLevel
    /// <summary>
    /// Takes an SLA and a level name and writes the late date that SLA returns for that level into
    /// a DateTime variable. GetAddedData declares that variable only on the Done path.
    /// </summary>
    [Serializable]
    [ComponentCategory("ServiceDesk.Data.SLA.Advanced")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
    public class GetLateDateForSLAByLevel : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        /// <summary>
        /// Defaults to Variable, and ReadFromStream leaves this default in place when a stream has
        /// no usage key, so Variable is the effective mode for such data.
        /// </summary>
        WebParamUsageType _usage_Input_serviceLevelAgreement = WebParamUsageType.Variable;

        /// <summary>
        /// When this is Parameter, the serviceLevelAgreement property is hidden by its
        /// HideIfValueIs attribute, and RunValidation adds no reason for it being empty.
        /// </summary>
        [PropertyEditor(typeof(RadioButtonGroup))]
        [System.ComponentModel.Category("input params")]
        [System.ComponentModel.DisplayName("serviceLevelAgreement")]
        public WebParamUsageType Usage_Input_serviceLevelAgreement
        {
            get { return _usage_Input_serviceLevelAgreement; }
            set
            {
                _usage_Input_serviceLevelAgreement = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// Holds either a variable reference or a fixed value; Run resolves it against the current
        /// data with GetValue. It is constructed for type SLA, matching the cast in Run.
        /// </summary>
        VariableOrValueDataType _serviceLevelAgreement = new VariableOrValueDataType(typeof(SLA));

        [System.ComponentModel.Category("input")]
        [VariableType(typeof(SLA))]
        [HideIfValueIs("Usage_Input_serviceLevelAgreement", WebParamUsageType.Parameter)]
        public VariableOrValueDataType serviceLevelAgreement
        {
            get { return _serviceLevelAgreement; }
            set
            {
                _serviceLevelAgreement = value;
                IsValid(true);
            }
        }

        WebParamUsageType _usage_Input_levelName = WebParamUsageType.Variable;

        [PropertyEditor(typeof(RadioButtonGroup))]
        [System.ComponentModel.Category("input params")]
        [System.ComponentModel.DisplayName("levelName")]
        public WebParamUsageType Usage_Input_levelName
        {
            get { return _usage_Input_levelName; }
            set
            {
                _usage_Input_levelName = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// Typed as string to match the cast in Run; the resolved text goes unchanged to
        /// SLA.GetLateDateForLevel.
        /// </summary>
        VariableOrValueDataType _levelName = new VariableOrValueDataType(typeof(string));

        [System.ComponentModel.Category("input")]
        [VariableType(typeof(string))]
        [HideIfValueIs("Usage_Input_levelName", WebParamUsageType.Parameter)]
        public VariableOrValueDataType levelName
        {
            get { return _levelName; }
            set
            {
                _levelName = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// The name under which Run stores its result and GetAddedData declares it.
        /// StringNotEmptyRule flags an empty value, and GetAddedData also treats null or "" as
        /// "adds nothing".
        /// </summary>
        string _resultName = "GetLateDateComponent1_Result";
        [System.ComponentModel.Category("output")]
        [System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [VariableType(typeof(DateTime), false, true)]
        [StringNotEmptyRule("'ResultVariableName' must be supplied")]
        public string ResultVariableName
        {
            get
            {
                return _resultName;
            }
            set
            {
                _resultName = value;
                IsValid(true);
            }
        }

        public const string DonePath = "Done";
        public const string NoResultPath = "NoResult";

        #region Validation
        /// <summary>
        /// Checks each input separately, so both reasons can appear together. An empty input in
        /// Variable mode gives BreakEditor, and in Static mode gives NoBreak. In Parameter mode it
        /// gives nothing, because the field is hidden then. Example: levelName empty with usage
        /// Static adds one NoBreak reason, "levelName must be filled in".
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList r = new InvalidReasonsList();

            if (serviceLevelAgreement.IsFilledIn() == false)
            {
                if (Usage_Input_serviceLevelAgreement == WebParamUsageType.Variable)
                    r.Add(new InvalidReason(this, "serviceLevelAgreement is empty", BreakLevel.BreakEditor, "serviceLevelAgreement"));
                else if (Usage_Input_serviceLevelAgreement == WebParamUsageType.Static)
                    r.Add(new InvalidReason(this, "serviceLevelAgreement must be filled in", BreakLevel.NoBreak, "serviceLevelAgreement"));
            }

            if (levelName.IsFilledIn() == false)
            {
                if (Usage_Input_levelName == WebParamUsageType.Variable)
                    r.Add(new InvalidReason(this, "levelName is empty", BreakLevel.BreakEditor, "levelName"));
                else if (Usage_Input_levelName == WebParamUsageType.Static)
                    r.Add(new InvalidReason(this, "levelName must be filled in", BreakLevel.NoBreak, "levelName"));
            }

            return r.GetInvalidReasons();
        }
        #endregion

        #region persistance
        /// <summary>
        /// The base state is written first, then the fields under fixed keys. ReadFromStream looks
        /// values up by these same keys, so renaming a key here without changing it there stops the
        /// value from loading.
        /// </summary>
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_serviceLevelAgreement", _serviceLevelAgreement);
            stream.AddValue("_levelName", _levelName);
            stream.AddValue("_resultName", _resultName);
            stream.AddValue("_usage_Input_serviceLevelAgreement", _usage_Input_serviceLevelAgreement);
            stream.AddValue("_usage_Input_levelName", _usage_Input_levelName);
        }

        /// <summary>
        /// The SLA, level and result-name keys are read without a presence check. The two usage
        /// keys are read only if ContainsValue finds them, otherwise the fields keep their Variable
        /// initializers.
        /// </summary>
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _serviceLevelAgreement = (VariableOrValueDataType)stream.GetValue("_serviceLevelAgreement", typeof(VariableOrValueDataType));
            _levelName = (VariableOrValueDataType)stream.GetValue("_levelName", typeof(VariableOrValueDataType));
            _resultName = stream.GetString("_resultName");

            if (stream.ContainsValue("_usage_Input_serviceLevelAgreement")) _usage_Input_serviceLevelAgreement = (WebParamUsageType)stream.GetValue("_usage_Input_serviceLevelAgreement", typeof(WebParamUsageType));
            if (stream.ContainsValue("_usage_Input_levelName")) _usage_Input_levelName = (WebParamUsageType)stream.GetValue("_usage_Input_levelName", typeof(WebParamUsageType));
        }
        #endregion persistance

        /// <summary>
        /// Lists only Done, and Run returns only Done, so this is the component's one outgoing
        /// path.
        /// </summary>
        public override string[] GetConnectionPaths()
        {
            //Here the available paths from this components Run is listed
            return new string[] {
                DonePath
            };
        }

        /// <summary>
        /// Any failure (an unresolvable input, a cast to the wrong type, or a null SLA causing a
        /// NullReferenceException on the call) reaches the catch block. The message is logged and
        /// the same exception is rethrown, so Run never returns a path after an error.
        /// </summary>
        public override string Run(IData data)
        {
            try
            {
                SLA sla = (SLA)serviceLevelAgreement.GetValue(data);
                string un = (string)levelName.GetValue(data);

                // Read once into a local so the same name is used for the indexer write below.
                string r = ResultVariableName;

                // The data indexer is assigned under the configured name, replacing any value
                // already stored there.
                data[r] = sla.GetLateDateForLevel(un);
                return DonePath;
            }
            catch (Exception ex)
            {
                LogDebug(data, ex.Message);
                throw;
            }
        }

        #region helpmethods for multi path data


        /// <summary>
        /// Tells the designer which variables a given path adds. Example: with ResultVariableName
        /// "GetLateDateComponent1_Result" and path "Done", it returns one DateTime definition with
        /// that name. For any other path, or a null or empty name, it returns an empty array.
        /// </summary>
        public DataDefinition[] GetAddedData(string path)
        {
            List<DataDefinition> res = new List<DataDefinition>();

            if (ResultVariableName != null && ResultVariableName != "" && path == DonePath)
                res.Add(new DataDefinition(ResultVariableName, typeof(DateTime), false));

            return res.ToArray();
        }
        #endregion

    }
    #endregion GetLateDateForSLAByLevel

    #region GetLateDateForSLA
    /// <summary>
    /// Same shape as GetLateDateForSLAByLevel but with no level input. Run stores the SLA's overall
    /// late date from GetLateDate() in the DateTime result variable.
    /// </summary>
    [Serializable]
    [ComponentCategory("ServiceDesk.Data.SLA.Advanced")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
    public class GetLateDateForSLA : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        /// <summary>
        /// Stream data without this key keeps this Variable default, as ReadFromStream shows.
        /// </summary>
        WebParamUsageType _usage_Input_serviceLevelAgreement = WebParamUsageType.Variable;

        [PropertyEditor(typeof(RadioButtonGroup))]
        [System.ComponentModel.Category("input params")]
        [System.ComponentModel.DisplayName("serviceLevelAgreement")]
        public WebParamUsageType Usage_Input_serviceLevelAgreement
        {
            get { return _usage_Input_serviceLevelAgreement; }
            set
            {
                _usage_Input_serviceLevelAgreement = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// Resolved in Run and cast to SLA; a resolved value of another type makes the cast throw
        /// inside the try block.
        /// </summary>
        VariableOrValueDataType _serviceLevelAgreement = new VariableOrValueDataType(typeof(SLA));

        [System.ComponentModel.Category("input")]
        [VariableType(typeof(SLA))]
        [HideIfValueIs("Usage_Input_serviceLevelAgreement", WebParamUsageType.Parameter)]
        public VariableOrValueDataType serviceLevelAgreement
        {
            get { return _serviceLevelAgreement; }
            set
            {
                _serviceLevelAgreement = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// The default name differs from the by-level component's, so two components dropped into
        /// one workflow do not write the same variable by default.
        /// </summary>
        string _resultName = "GetLateDateComponent_Result";
        [System.ComponentModel.Category("output")]
        [System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [VariableType(typeof(DateTime), false, true)]
        [StringNotEmptyRule("'ResultVariableName' must be supplied")]
        public string ResultVariableName
        {
            get
            {
                return _resultName;
            }
            set
            {
                _resultName = value;
                IsValid(true);
            }
        }

        public const string DonePath = "Done";
        public const string NoResultPath = "NoResult";

        #region Validation
        /// <summary>
        /// With only one input, this yields at most one reason: BreakEditor in Variable mode,
        /// NoBreak in Static mode, and none in Parameter mode.
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList r = new InvalidReasonsList();

            if (serviceLevelAgreement.IsFilledIn() == false)
            {
                if (Usage_Input_serviceLevelAgreement == WebParamUsageType.Variable)
                    r.Add(new InvalidReason(this, "serviceLevelAgreement is empty", BreakLevel.BreakEditor, "serviceLevelAgreement"));
                else if (Usage_Input_serviceLevelAgreement == WebParamUsageType.Static)
                    r.Add(new InvalidReason(this, "serviceLevelAgreement must be filled in", BreakLevel.NoBreak, "serviceLevelAgreement"));
            }

            return r.GetInvalidReasons();
        }
        #endregion

        #region persistance
        /// <summary>
        /// Writes three keys after the base state; there is no level key because this component has
        /// no level input.
        /// </summary>
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_serviceLevelAgreement", _serviceLevelAgreement);
            stream.AddValue("_resultName", _resultName);
            stream.AddValue("_usage_Input_serviceLevelAgreement", _usage_Input_serviceLevelAgreement);
        }

        /// <summary>
        /// The usage key is optional on read, while the SLA and result-name keys are read
        /// unconditionally.
        /// </summary>
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _serviceLevelAgreement = (VariableOrValueDataType)stream.GetValue("_serviceLevelAgreement", typeof(VariableOrValueDataType));
            _resultName = stream.GetString("_resultName");

            if (stream.ContainsValue("_usage_Input_serviceLevelAgreement")) _usage_Input_serviceLevelAgreement = (WebParamUsageType)stream.GetValue("_usage_Input_serviceLevelAgreement", typeof(WebParamUsageType));
        }
        #endregion persistance

        /// <summary>
        /// Done is the only path declared, and the only value Run returns.
        /// </summary>
        public override string[] GetConnectionPaths()
        {
            //Here the available paths from this components Run is listed
            return new string[] {
                DonePath
            };
        }

        /// <summary>
        /// Resolves the SLA, stores GetLateDate() under ResultVariableName, and returns Done. An
        /// exception is logged by message and rethrown unchanged.
        /// </summary>
        public override string Run(IData data)
        {
            try
            {
                SLA sla = (SLA)serviceLevelAgreement.GetValue(data);

                string r = ResultVariableName;

                data[r] = sla.GetLateDate();
                return DonePath;
            }
            catch (Exception ex)
            {
                LogDebug(data, ex.Message);
                throw;
            }
        }

        #region helpmethods for multi path data


        /// <summary>
        /// Returns a single DateTime definition only for path "Done" with a non-empty result name;
        /// otherwise it returns an empty array.
        /// </summary>
        public DataDefinition[] GetAddedData(string path)
        {
            List<DataDefinition> res = new List<DataDefinition>();

            if (ResultVariableName != null && ResultVariableName != "" && path == DonePath)
                res.Add(new DataDefinition(ResultVariableName, typeof(DateTime), false));

            return res.ToArray();
        }
        #endregion

    }
    #endregion GetLateDateForSLA

    #region GetComplianceForSLA
    /// <summary>
    /// Copies the SLA's Compliance value into a variable typed SLACompliance and always leaves on
    /// Done. To branch on the value instead, use GetComplianceRuleBySLA.
    /// </summary>
    [Serializable]
    [ComponentCategory("ServiceDesk.Data.SLA.Advanced")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
    public class GetComplianceForSLA : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        WebParamUsageType _usage_Input_serviceLevelAgreement = WebParamUsageType.Variable;

        [PropertyEditor(typeof(RadioButtonGroup))]
        [System.ComponentModel.Category("input params")]
        [System.ComponentModel.DisplayName("serviceLevelAgreement")]
        public WebParamUsageType Usage_Input_serviceLevelAgreement
        {
            get { return _usage_Input_serviceLevelAgreement; }
            set
            {
                _usage_Input_serviceLevelAgreement = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// The single input; its usage mode decides how RunValidation reports it when empty.
        /// </summary>
        VariableOrValueDataType _serviceLevelAgreement = new VariableOrValueDataType(typeof(SLA));

        [System.ComponentModel.Category("input")]
        [VariableType(typeof(SLA))]
        [HideIfValueIs("Usage_Input_serviceLevelAgreement", WebParamUsageType.Parameter)]
        public VariableOrValueDataType serviceLevelAgreement
        {
            get { return _serviceLevelAgreement; }
            set
            {
                _serviceLevelAgreement = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// The VariableType attribute names SLACompliance, matching the type declared in
        /// GetAddedData and the value Run stores.
        /// </summary>
        string _resultName = "GetComplianceComponent1_Result";
        [System.ComponentModel.Category("output")]
        [System.ComponentModel.Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [VariableType(typeof(SLACompliance), false, true)]
        [StringNotEmptyRule("'ResultVariableName' must be supplied")]
        public string ResultVariableName
        {
            get
            {
                return _resultName;
            }
            set
            {
                _resultName = value;
                IsValid(true);
            }
        }

        public const string DonePath = "Done";
        public const string NoResultPath = "NoResult";

        #region Validation
        /// <summary>
        /// The same rule as the other components: empty in Variable mode blocks with BreakEditor,
        /// empty in Static mode gives NoBreak, and Parameter mode gives no reason.
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList r = new InvalidReasonsList();

            if (serviceLevelAgreement.IsFilledIn() == false)
            {
                if (Usage_Input_serviceLevelAgreement == WebParamUsageType.Variable)
                    r.Add(new InvalidReason(this, "serviceLevelAgreement is empty", BreakLevel.BreakEditor, "serviceLevelAgreement"));
                else if (Usage_Input_serviceLevelAgreement == WebParamUsageType.Static)
                    r.Add(new InvalidReason(this, "serviceLevelAgreement must be filled in", BreakLevel.NoBreak, "serviceLevelAgreement"));
            }

            return r.GetInvalidReasons();
        }
        #endregion

        #region persistance
        /// <summary>
        /// The keys written here must stay aligned with those read in ReadFromStream below.
        /// </summary>
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_serviceLevelAgreement", _serviceLevelAgreement);
            stream.AddValue("_resultName", _resultName);
            stream.AddValue("_usage_Input_serviceLevelAgreement", _usage_Input_serviceLevelAgreement);
        }

        /// <summary>
        /// A missing usage key leaves the mode at Variable; the other two keys are read directly.
        /// </summary>
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _serviceLevelAgreement = (VariableOrValueDataType)stream.GetValue("_serviceLevelAgreement", typeof(VariableOrValueDataType));
            _resultName = stream.GetString("_resultName");

            if (stream.ContainsValue("_usage_Input_serviceLevelAgreement")) _usage_Input_serviceLevelAgreement = (WebParamUsageType)stream.GetValue("_usage_Input_serviceLevelAgreement", typeof(WebParamUsageType));
        }
        #endregion persistance

        /// <summary>
        /// One outgoing path, Done, which matches what Run returns.
        /// </summary>
        public override string[] GetConnectionPaths()
        {
            //Here the available paths from this components Run is listed
            return new string[] {
                DonePath
            };
        }

        /// <summary>
        /// Stores the enum value itself, not its name, under ResultVariableName. The result
        /// variable therefore holds an SLACompliance and not a string.
        /// </summary>
        public override string Run(IData data)
        {
            try
            {
                SLA sla = (SLA)serviceLevelAgreement.GetValue(data);

                string r = ResultVariableName;

                data[r] = sla.Compliance;
                return DonePath;
            }
            catch (Exception ex)
            {

                // The log records only the message; the rethrow keeps the original exception and
                // stack for the caller.
                LogDebug(data, ex.Message);
                throw;
            }
        }

        #region helpmethods for multi path data


        /// <summary>
        /// Declares an SLACompliance variable on Done when a result name is set, and nothing
        /// otherwise.
        /// </summary>
        public DataDefinition[] GetAddedData(string path)
        {
            List<DataDefinition> res = new List<DataDefinition>();

            if (ResultVariableName != null && ResultVariableName != "" && path == DonePath)
                res.Add(new DataDefinition(ResultVariableName, typeof(SLACompliance), false));

            return res.ToArray();
        }
        #endregion

    }
    #endregion GetComplianceForSLA

    #region GetComplianceRuleBySLA
    /// <summary>
    /// Branches the workflow on an SLA's compliance: each SLACompliance member name becomes an
    /// outgoing path, and Run returns the name of the current value. It has no result variable and
    /// writes nothing to the data.
    /// </summary>
    [Serializable]
    [ComponentCategory("ServiceDesk.Data.SLA.Advanced")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
    public class GetComplianceRuleBySLA : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        /// <summary>
        /// Defaults to Variable; a stream without the usage key keeps this value on load.
        /// </summary>
        WebParamUsageType _usage_Input_serviceLevelAgreement = WebParamUsageType.Variable;

        [PropertyEditor(typeof(RadioButtonGroup))]
        [System.ComponentModel.Category("input params")]
        [System.ComponentModel.DisplayName("serviceLevelAgreement")]
        public WebParamUsageType Usage_Input_serviceLevelAgreement
        {
            get { return _usage_Input_serviceLevelAgreement; }
            set
            {
                _usage_Input_serviceLevelAgreement = value;
                IsValid(true);
            }
        }

        /// <summary>
        /// The only input; Run resolves it and reads its Compliance property to pick the path.
        /// </summary>
        VariableOrValueDataType _serviceLevelAgreement = new VariableOrValueDataType(typeof(SLA));

        [System.ComponentModel.Category("input")]
        [VariableType(typeof(SLA))]
        [HideIfValueIs("Usage_Input_serviceLevelAgreement", WebParamUsageType.Parameter)]
        public VariableOrValueDataType serviceLevelAgreement
        {
            get { return _serviceLevelAgreement; }
            set
            {
                _serviceLevelAgreement = value;
                IsValid(true);
            }
        }

        #region Validation
        /// <summary>
        /// There is no result-name check because this component has no output variable.
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList r = new InvalidReasonsList();

            if (serviceLevelAgreement.IsFilledIn() == false)
            {
                if (Usage_Input_serviceLevelAgreement == WebParamUsageType.Variable)
                    r.Add(new InvalidReason(this, "serviceLevelAgreement is empty", BreakLevel.BreakEditor, "serviceLevelAgreement"));
                else if (Usage_Input_serviceLevelAgreement == WebParamUsageType.Static)
                    r.Add(new InvalidReason(this, "serviceLevelAgreement must be filled in", BreakLevel.NoBreak, "serviceLevelAgreement"));
            }

            return r.GetInvalidReasons();
        }
        #endregion

        #region persistance
        /// <summary>
        /// Persists only the SLA input and its usage mode, since there is no result name to save.
        /// </summary>
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_serviceLevelAgreement", _serviceLevelAgreement);
            stream.AddValue("_usage_Input_serviceLevelAgreement", _usage_Input_serviceLevelAgreement);
        }

        /// <summary>
        /// The SLA key is read unconditionally; the usage key only if present.
        /// </summary>
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _serviceLevelAgreement = (VariableOrValueDataType)stream.GetValue("_serviceLevelAgreement", typeof(VariableOrValueDataType));

            if (stream.ContainsValue("_usage_Input_serviceLevelAgreement")) _usage_Input_serviceLevelAgreement = (WebParamUsageType)stream.GetValue("_usage_Input_serviceLevelAgreement", typeof(WebParamUsageType));
        }
        #endregion persistance

        /// <summary>
        /// Paths come from Enum.GetNames, so there is one path per SLACompliance member in
        /// declaration order. Adding or renaming a member changes the available connections.
        /// </summary>
        public override string[] GetConnectionPaths()
        {
            return Enum.GetNames(typeof(SLACompliance));
        }

        /// <summary>
        /// Enum.GetName turns the compliance value into the member name, which matches one of the
        /// names listed by GetConnectionPaths. A numeric value that is not a defined member makes
        /// GetName return null.
        /// </summary>
        public override string Run(IData data)
        {
            try
            {
                SLA sla = (SLA)serviceLevelAgreement.GetValue(data);
                string res = Enum.GetName(typeof(SLACompliance), sla.Compliance);
                return res;
               
            }
            catch (Exception ex)
            {
                LogDebug(data, ex.Message);
                throw;
            }
        }

        #region helpmethods for multi path data


        /// <summary>
        /// Always returns an empty array, whatever the path, because this component only chooses a
        /// path and adds no variables.
        /// </summary>
        public DataDefinition[] GetAddedData(string path)
        {
            List<DataDefinition> res = new List<DataDefinition>();
            return res.ToArray();
        }
        #endregion

    }
    #endregion GetComplianceRuleBySLA




}
