/*
 * Calls GetAllArticleCategories on an Articles web-service proxy and stores the returned
 * BlogCategory array in the process data. The configuration holds a URL, a timeout, an optional
 * security token and a sessionID, whose usage mode decides whether it is sent, checked or replaced
 * by null. RunValidation checks the URL and the sessionID against that mode, and WriteToStream and
 * ReadFromStream persist the settings. Run resolves each value from the data, gets the proxy from
 * ProxyFactory, overrides its URL and timeout, makes the call, and applies the CanReturnNull rule
 * to the reply.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Collections.Generic;
using System.Xml.Serialization;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Ensemble.ArticlesMan;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Security;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Components.Default.Security;
using LogicBase.Framework;

namespace SD.Components.ServiceCalls {
    [ComponentCategory("Process Manager.Blogman")]
    [ServiceContext("ServiceDesk")]
    [PropertyPageJoin("Configuration", "relative url", "headers", "inputs", "outputs")]
    [PropertyPageJoin("Advanced", "Others")]
    [PropertyPageJoin("Security", "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
    [PropertyPageOrder("Configuration", "Advanced", "Settings")]
    [PropertyPageJoin("Directory Service", "Session")]
    [Serializable]
    public class GetAllBlogCategoriesComponent : AbstractSinglePathProcessComponent, IStorable, ISinglePathDataAdded, ISinglePathComponent
    {
        public GetAllBlogCategoriesComponent() { }

        #region internal properties
        /// <summary>
        /// Either a literal or a variable that resolves to an Int32, with 10000 as the literal
        /// default. Run assigns it unchanged to the proxy's Timeout.
        /// </summary>
        VariableOrValueDataType _Timeout = new VariableOrValueDataType(typeof(int), 10000);
        [VariableOrValueNotEmptyRule()]
        [VariableType(typeof(Int32), false)]
        [Category("Others")]
        public VariableOrValueDataType Timeout
        {
            get { return _Timeout; }
            set { _Timeout = value; IsValid(true); }
        }

        /// <summary>
        /// The usage mode defaults to Input. With Ignore, Run sends null instead of the configured
        /// value; Input and MustSetForWS send the value, and they differ only in how RunValidation
        /// treats an empty sessionID.
        /// </summary>
        WebParamUsageType _usage_Input_sessionID = WebParamUsageType.Input;
        VariableOrValueDataType _sessionID = new VariableOrValueDataType(typeof(String));
        [DisplayName("sessionID"), Category("input params"), PropertyEditor(typeof(RadioButtonGroup))]
        public WebParamUsageType Usage_Input_sessionID
        {
            get { return _usage_Input_sessionID; }
            set { _usage_Input_sessionID = value; IsValid(true); }

        }
        [Category("inputs"), VariableType(typeof(String)), HideIfValueIs("Usage_Input_sessionID", WebParamUsageType.Ignore)]
        public VariableOrValueDataType sessionID
        {
            get { return _sessionID; }
            set { _sessionID = value; IsValid(true); }
        }


        /// <summary>
        /// Run assigns this to the proxy's Url after the factory has created the proxy, so it
        /// replaces any URL the proxy started with.
        /// </summary>
        VariableOrValueDataType _Url = new VariableOrValueDataType(typeof(string));
        [Category("relative url"), VariableType(typeof(String)), VariableOrValueNotEmptyRule()]
        public VariableOrValueDataType Url
        {
            get { return _Url; }
            set { _Url = value; IsValid(true); }
        }
        /// <summary>
        /// Optional. When it is not filled in, ProxyFactory receives a null token.
        /// </summary>
        VariableOrValueDataType _securityToken = new VariableOrValueDataType(typeof(ProxySecurityToken));
        [VariableType(typeof(ProxySecurityToken)), Category("Security")]
        public VariableOrValueDataType SecurityToken
        {
            get { return _securityToken; }
            set { _securityToken = value; IsValid(true); }
        }

        /// <summary>
        /// Decides whether a null reply is stored or makes Run throw. It is also passed into the
        /// DataDefinition declared by GetAddedData.
        /// </summary>
        bool _canReturnNull = false;
        [PropertyIndex(0), Category("outputs")]
        public bool CanReturnNull
        {
            get { return _canReturnNull; }
            set { _canReturnNull = value; IsValid(true); }
        }
        /// <summary>
        /// Name of the data entry that receives the BlogCategory array. When it is null or empty,
        /// GetAddedData declares nothing.
        /// </summary>
        string _Result = "GetAllBlogCategoriesComponentResult";
        [Category("outputs")]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        [VariableType(typeof(BlogCategory), true, true)]
        [StringNotEmptyRule]
        public string Result
        {
            get { return _Result; }
            set { _Result = value; IsValid(true); }
        }
        #endregion

        #region validation
        /// <summary>
        /// An empty sessionID gives a normal reason under MustSetForWS, a reason with
        /// BreakLevel.None under Input, and no reason under Ignore.
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList invalids = new InvalidReasonsList();
            // Checks only the DefaultValue of the URL, so an empty or null value there is reported
            // whatever the variable part holds.
            if (_Url.DefaultValue == null || _Url.DefaultValue.ToString().Equals(string.Empty))
            {
                invalids.Add(new InvalidReason(this, "URL can't be null or empty."));
            }
            if (!_sessionID.IsFilledIn())
            {
                if (_usage_Input_sessionID == WebParamUsageType.MustSetForWS)
                {
                    invalids.Add(new InvalidReason(this, "'sessionID' must be filled in", "sessionID"));
                }
                else if (_usage_Input_sessionID == WebParamUsageType.Input)
                {
                    invalids.Add(new InvalidReason(this, "'sessionID' is empty", BreakLevel.None, "sessionID"));
                }
            }
            return invalids.GetInvalidReasons();
        }
        #endregion

        #region serialization
        /// <summary>
        /// The keys written here must match the lookups in ReadFromStream.
        /// </summary>
        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_Url", _Url);
            stream.AddValue("_Timeout", _Timeout);
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_Result", _Result);

            // new properties to support ignoring params!

            stream.AddValue("_usage_Input_sessionID", _usage_Input_sessionID);

            stream.AddValue("_sessionID", _sessionID);

            stream.AddValue("_securityToken", _securityToken);
        }
        /// <summary>
        /// _Url, _Timeout and _Result are read without a presence check. The other keys are
        /// guarded, so a stream without them keeps the initial values: false, Input, an empty
        /// sessionID and an empty token.
        /// </summary>
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _Url = (VariableOrValueDataType)stream.GetValue("_Url", typeof(VariableOrValueDataType));
            _Timeout = (VariableOrValueDataType)stream.GetValue("_Timeout", typeof(VariableOrValueDataType));
            if (stream.ContainsValue("_canReturnNull"))
                _canReturnNull = stream.GetBoolean("_canReturnNull");
            _Result = (string)stream.GetValue("_Result", typeof(string));


            // new properties to support ignoring params!
            if (stream.ContainsValue("_usage_Input_sessionID"))
            {
                _usage_Input_sessionID = (WebParamUsageType)stream.GetValue("_usage_Input_sessionID", typeof(WebParamUsageType));
            }


            if (stream.ContainsValue("_sessionID"))
            {
                _sessionID = (VariableOrValueDataType)stream.GetValue("_sessionID", typeof(VariableOrValueDataType));
            }


            if (stream.ContainsValue("_securityToken"))
                _securityToken = (VariableOrValueDataType)stream.GetValue("_securityToken", typeof(VariableOrValueDataType));
        }
        #endregion

        #region ISinglePathDataAdded Members

        /// <summary>
        /// Returns an empty array when no result name is set, and otherwise one entry whose
        /// nullability follows CanReturnNull.
        /// </summary>
        public DataDefinition[] GetAddedData()
        {
            List<DataDefinition> retVal = new List<DataDefinition>();
            if (Result != null && Result != "")
            {
                retVal.Add(new DataDefinition(Result, typeof(BlogCategory), true, CanReturnNull));
            }
            return retVal.ToArray();
        }

        #endregion

        #region run
        public override void Run(IData data)
        {
            try
            {
                #region args

                // value for input parameter sessionID of component GetAllBlogCategoriesComponent
                object tmp_sessionID = null; 
                // value for input parameter Url of component GetAllBlogCategoriesComponent
                string tmp_Url = null; 
                // value for input parameter Timeout of component GetAllBlogCategoriesComponent
                int tmp_Timeout = (Int32)0; 
                // value for input parameter SecurityToken of component GetAllBlogCategoriesComponent
                ProxySecurityToken tmp_SecurityToken = null; 

                // The value is read and cast to string even in Ignore mode, where the next step
                // overwrites it with null.
                tmp_sessionID = (string)this.sessionID.GetValue(data);

                // check if standard value is set for this web parameter, indicated by this.Usage_Input_sessionID.
                if (this.Usage_Input_sessionID == WebParamUsageType.Ignore)
                {
                    // value type parameter not allowed here
                    if (typeof(String).IsValueType)
                        throw new Exception("ValueType webparam cannot be ignored");

                    tmp_sessionID = (string)null;
                }
                else // else use defined parameter, this can be WebParamUsageType.Input or WebParamUsageType.MustSetForWS
                {
                    if (IsDebugEnabled)
                    {
                        if (tmp_sessionID != null)
                        {
                            LogDebug(data, String.Format("Param {0} of type = {1} and value = {2}", "sessionID", typeof(String), tmp_sessionID));
                        }
                        else
                        {
                            LogDebug(data, String.Format("Param {0} of type = {1} and value is NULL", "sessionID", typeof(String)));
                        }
                    }
                }

                tmp_Url = (string)Url.GetValue(data);
                if (IsDebugEnabled) 
                { 
                    LogDebug(data, "Url = " + tmp_Url); 
                }
                tmp_Timeout = (Int32)Timeout.GetValue(data);
                if (IsDebugEnabled) 
                { 
                    LogDebug(data, "Timeout = " + tmp_Timeout);
                }

                // The token is resolved only when it is filled in, so an unset token reaches
                // ProxyFactory as null.
                tmp_SecurityToken = null;
                if (_securityToken.IsFilledIn())
                {
                    tmp_SecurityToken = (ProxySecurityToken)_securityToken.GetValue(data);
                } 
                
                #endregion

                #region prepare / lookup web service

                // The cast requires ProxyFactory to return an Articles instance for this type.
                Articles tmp_serviceCaller = (Articles)ProxyFactory.GetProxy(typeof(Articles),tmp_SecurityToken);

              	#endregion

                #region invoke

                // Url and Timeout are set on the proxy after it is created, so the component's
                // settings take precedence over the proxy's own.
                tmp_serviceCaller.Url = tmp_Url;
                tmp_serviceCaller.Timeout = tmp_Timeout;
                // The session string is null when the usage mode is Ignore.
                LogicBase.Core.Ensemble.ArticlesMan.BlogCategory[] tmp_result = tmp_serviceCaller.GetAllArticleCategories((string)tmp_sessionID);

                #endregion

                #region return handling
                // With CanReturnNull true, a null reply is stored as null; otherwise it fails the run.
                if (tmp_result != null || CanReturnNull)
                {
                    data[Result] = tmp_result;
                }
                else if (!CanReturnNull) // else set it on IData container only when CanReturnNull is true.
                {
                    // Reached only when the reply is null and CanReturnNull is false.
                    Exception tmp_exception = new Exception("Null return is not allowed");
                    if (IsErrorEnabled)
                        LogError(data, tmp_exception);
                    throw tmp_exception;
                }
                #endregion

                if (IsDebugEnabled) 
                { 
                    LogDebug(data, "done!");
                }
            }
            catch (Exception ex)
            {
                // Every exception, including the null-return one already logged above, is logged
                // here and rethrown with throw, which keeps its original stack trace.
                if (IsErrorEnabled)
                {
                    LogError(data, "Exception at Run method with message :" + ex.Message);
                }
                throw;
            }
        }
        #endregion

    }

}
