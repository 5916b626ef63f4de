/*
 * Calls the ServiceDeskDataServices SearchProblems operation and stores the ProblemSearchResult
 * array in the process variable named by Result. The SearchText parameter is governed by a
 * WebParamUsageType: FixedValue requires a value, ContainsValue allows an empty one with a
 * non-blocking warning, and IsNull hides the field and sends null. CanReturnNull links
 * GetAddedData, which marks the output as nullable, with Run, which either stores or rejects a
 * null reply. Url, Timeout, security token, usage and search text are saved with matching keys,
 * and the newer keys are read only when present.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Components.Default.Security;
using LogicBase.Core.Utilities;
using LogicBase.Framework;

using Alvovio.ServiceDesk.Legacy.Core;
using SD.Components.ServiceDeskDataServices;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using LogicBase.Core.Licensing.New.Attributes;
using System.Web.UI;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;


namespace SD.Components.ServiceCalls
{
    [PropertyPageOrder("Configuration", "Advanced", "Settings")]
    [ServiceContext("ServiceDesk")]
    [ComponentCategory("ServiceDesk.Data.DataServices")]
    [PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
    [PropertyPageJoin("Advanced", "Others")]
    [PropertyPageJoin("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
    [AltirisPublisher()]
    [PropertyPageJoin("Directory Service", "Session")]
    [Serializable]
    public class SearchForProblemsComponent : AbstractSinglePathProcessComponent, ISinglePathDataAdded
    {
        /// <summary>
        /// The default Url is set only in design mode, so a newly placed component shows a local
        /// service address. At run time Url comes from ReadFromStream.
        /// </summary>
        public SearchForProblemsComponent()
        {
            if (DesignMode.IsInDesignMode)
            {                
                this.Url.DefaultValue = "http://localhost/SD.DataServices/ServiceDeskDataServices.asmx";
            }            
        }

        [VariableOrValueNotEmptyRule()]
        [Category("Others")]
        [VariableType(typeof(Int32), false, false)]
        public VariableOrValueDataType Timeout
        {
            get
            {
                return this._Timeout;
            }
            set
            {
                this._Timeout = value;
                this.IsValid(true);
            }
        }

        /// <summary>
        /// Default timeout of 10000, passed unchanged to proxy.Timeout in Run.
        /// </summary>
        private VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(Int32), 10000);
        

        /// <summary>
        /// Starts as ContainsValue, so a new component accepts an empty SearchText with only a
        /// warning from RunValidation.
        /// </summary>
        private WebParamUsageType _usage_Input_SearchText = WebParamUsageType.ContainsValue;
        [Category("input params")]
        [PropertyEditor(typeof(RadioButtonGroup))]
        [DisplayName("SearchText")]
        public WebParamUsageType Usage_Input_SearchText
        {
            get
            {
                return this._usage_Input_SearchText;
            }
            set
            {
                this._usage_Input_SearchText = value;
                this.IsValid(true);
            }
        }
        
        private VariableOrValueDataType _SearchText = new VariableOrValueDataType(typeof(string));
        /// <summary>
        /// Hidden in the designer when usage is IsNull, because Run then ignores the value and
        /// sends null.
        /// </summary>
        [HideIfValueIs("Usage_Input_SearchText", WebParamUsageType.IsNull)]
        [Category("inputs")]
        [VariableType(typeof(string), false, false)]
        public VariableOrValueDataType SearchText
        {
            get
            {
                return this._SearchText;
            }
            set
            {
                this._SearchText = value;
                this.IsValid(true);
            }
        }
        

        private VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        [VariableOrValueNotEmptyRule()]
        [Category("relative url")]
        [VariableType(typeof(string), false, false)]
        public VariableOrValueDataType Url
        {
            get
            {
                return this._Url;
            }
            set
            {
                this._Url = value;
                this.IsValid(true);
            }
        }
        

        private VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
        [VariableType(typeof(ProxySecurityToken))]
        [Category("Security")]
        public VariableOrValueDataType SecurityToken
        {
            get
            {
                return this._securityToken;
            }
            set
            {
                this._securityToken = value;
                this.IsValid(true);
            }
        }
        
        
        /// <summary>
        /// When false, a null reply from the service fails the run; when true, the output is
        /// declared nullable and a null reply is stored.
        /// </summary>
        private bool _canReturnNull = false;        
        [Category("outputs")]
        [PropertyIndex(0)]        
        public bool CanReturnNull
        {
            get
            {
                return this._canReturnNull;
            }
            set
            {
                this._canReturnNull = value;
                this.IsValid(true);
            }
        }


        /// <summary>
        /// Default name of the output variable that Run writes; empty or null means GetAddedData
        /// declares nothing.
        /// </summary>
        private string _Result = "SearchProblemsComponentResult";
        [StringNotEmptyRule()]
        [Category("outputs")]
        [VariableType(typeof(SD.Components.DB.ProblemSearchResult), true, true)]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]        
        public string Result
        {
            get
            {
                return this._Result;
            }
            set
            {
                this._Result = value;
                this.IsValid(true);
            }
        }


        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList list = new InvalidReasonsList();

            // Only an empty SearchText can produce a reason, and the result depends on usage.
            // FixedValue gives a reason that blocks the run. ContainsValue gives one marked
            // DontBreakRun. IsNull gives none, because the value is not used.
            if (!this._SearchText.IsFilledIn())
            {
                //if usage is fixed
                if (this._usage_Input_SearchText == WebParamUsageType.FixedValue)
                {
                    list.Add(new InvalidReason(this, "'SearchText' must be filled in", new string[] { "SearchText" }));
                }
                //if usage is allow value
                else if (this._usage_Input_SearchText == WebParamUsageType.ContainsValue)
                {
                    list.Add(new InvalidReason(this, "'SearchText' is empty", BreakLevel.DontBreakRun, new string[] { "SearchText" }));
                }
            }

            return list.GetInvalidReasons();
        }
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_Url", this._Url);
            stream.AddValue("_Timeout", this._Timeout);
            stream.AddValue("_canReturnNull", this._canReturnNull);
            stream.AddValue("_Result", this._Result);
            stream.AddValue("_usage_Input_SearchText", this._usage_Input_SearchText);
            stream.AddValue("_SearchText", this._SearchText);
            // The keys must match those in ReadFromStream exactly.
            stream.AddValue("_securityToken", this._securityToken);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            this._Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            this._Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            // This key and the usage, search text and token keys are read only when present.
            // Streams without them load with the field initializer values: CanReturnNull false,
            // usage ContainsValue, an empty search text, and an empty token.
            if (stream.ContainsValue("_canReturnNull"))
                this._canReturnNull = stream.GetBoolean("_canReturnNull");
            this._Result = (string)stream.GetValue("_Result", typeof(string));
            if (stream.ContainsValue("_usage_Input_SearchText"))
            {
                this._usage_Input_SearchText = (WebParamUsageType)stream.GetValue("_usage_Input_SearchText", typeof(WebParamUsageType));
            }
            if (stream.ContainsValue("_SearchText"))
            {
                this._SearchText = (VariableOrValueDataType)stream.GetValue("_SearchText", typeof(VariableOrValueDataType));
            }           
            if (stream.ContainsValue("_securityToken"))
                this._securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
        }

        /// <summary>
        /// The list is rebuilt on every call, so changing CanReturnNull or Result changes the
        /// declared output the next time the host asks.
        /// </summary>
        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> list = new List<DataDefinition>();

            if (this._Result != null)
            {
                if (this._Result != "")
                {
                    list.Add(new DataDefinition(this._Result, typeof(SD.Components.DB.ProblemSearchResult), true, this.CanReturnNull));
                }
            }

            return list.ToArray();
        }

        public override void Run(IData data)
        {
            try
            {
                object searchText = null;
                // The value is resolved before usage is checked, so with IsNull it is still read
                // and then discarded below.
                searchText = this.SearchText.GetValue(data);
                //Scalar webparams
                if (this._usage_Input_SearchText != WebParamUsageType.IsNull)
                {
                    if (base.IsDebugEnabled)
                    {
                        if (searchText != null)
                        {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "SearchText", typeof(string), searchText));
                        }
                        else
                        {
                            this.LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "SearchText", typeof(string)));
                        }
                    }
                }
                else
                {
                    // String is a reference type, so this check is false and an ignored SearchText
                    // simply becomes null rather than throwing.
                    if (typeof(string).IsValueType)
                    {
                        throw new Exception("ValueType webparam cannot be ignored");
                    }

                    searchText = null;
                }
                
                //Determine Url to use
                string URL = (string)this._Url.GetValue(data);
                if (base.IsDebugEnabled)
                {
                    this.LogDebug(data, "Url = " + URL);
                }

                //Determine Timeout value
                int timeout = (int)this._Timeout.GetValue(data);
                if (base.IsDebugEnabled)
                {
                    this.LogDebug(data, "Timeout = " + timeout.ToString());
                }
                
                //Determine credentials to use
                ProxySecurityToken securityToken = null;
                // The token is resolved only when set; otherwise null goes to
                // ProxyFactory.GetProxy.
                if (this._securityToken.IsFilledIn())
                {
                    securityToken = (ProxySecurityToken)this._securityToken.GetValue(data);
                }

                // A new proxy is requested on every run and then given this run's Url and Timeout
                // before the call.
                ServiceDeskDataServices.ServiceDeskDataServices proxy = (ServiceDeskDataServices.ServiceDeskDataServices)ProxyFactory.GetProxy(typeof(ServiceDeskDataServices.ServiceDeskDataServices), securityToken);

                proxy.Url = URL;
                proxy.Timeout = timeout;

                //Get the output data
                SD.Components.DB.ProblemSearchResult[] problemSearchResults = proxy.SearchProblems((string)searchText);
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if (problemSearchResults != null || this.CanReturnNull)
                {
                    data[this.Result] = problemSearchResults;
                }
                else if (!this.CanReturnNull)
                {
                    // The error is logged here, and the outer catch then logs its message again
                    // before rethrowing the same exception.
                    Exception ex = new Exception("Null return is not allowed");
                    if (base.IsErrorEnabled) this.LogError(data, ex);
                    throw ex;
                }
                

                if (base.IsDebugEnabled)
                {
                    this.LogDebug(data, "done!");
                }
            }
            catch (Exception ex)
            {
                if (base.IsErrorEnabled)
                {
                    this.LogError(data, "Exception at Run method with message :" + ex.Message);
                }

                // A bare throw keeps the original stack trace, whether the error came from the
                // service call or from the null-reply check above.
                throw;
            }
        }
    }
}
