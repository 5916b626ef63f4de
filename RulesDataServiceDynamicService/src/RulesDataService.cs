namespace RulesDataServiceDynamicService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using LogicBase.Framework;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("LogicBase.Tool.Generator", "7.5.2001.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RulesDataServiceSoap", Namespace="http://garrenia.com/ensemble")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EntityBase))]
    public class RulesDataService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public RulesDataService() {
            this.Url = "http://localhost/ProcessManager/RulesEngine/RulesDataService.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/LoginUser", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public string LoginUser(string userEmail, string password) {
            object[] results = this.Invoke("LoginUser", new object[] {
                        userEmail,
                        password});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/ListRulesetsForServiceId", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public RulesetData[] ListRulesetsForServiceId(string serviceId) {
            object[] results = this.Invoke("ListRulesetsForServiceId", new object[] {
                        serviceId});
            return ((RulesetData[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/ListAllRulesets", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public RulesetData[] ListAllRulesets() {
            object[] results = this.Invoke("ListAllRulesets", new object[0]);
            return ((RulesetData[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/GetRulesetByRulesetId", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public RulesetData GetRulesetByRulesetId(string rulesetId) {
            object[] results = this.Invoke("GetRulesetByRulesetId", new object[] {
                        rulesetId});
            return ((RulesetData)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/GetRulesetByRulesetName", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public RulesetData GetRulesetByRulesetName(string rulesetName) {
            object[] results = this.Invoke("GetRulesetByRulesetName", new object[] {
                        rulesetName});
            return ((RulesetData)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/GetRulesetByRulesetNameAndServiceId", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public RulesetData GetRulesetByRulesetNameAndServiceId(string rulesetName, string serviceId) {
            object[] results = this.Invoke("GetRulesetByRulesetNameAndServiceId", new object[] {
                        rulesetName,
                        serviceId});
            return ((RulesetData)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/GetRuleConstraintValueMapById", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public RuleConstraintValueMap GetRuleConstraintValueMapById(string ruleConstraintValueMapId) {
            object[] results = this.Invoke("GetRuleConstraintValueMapById", new object[] {
                        ruleConstraintValueMapId});
            return ((RuleConstraintValueMap)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/GetRuleConstraintValueMapByServiceIdAndName", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public RuleConstraintValueMap GetRuleConstraintValueMapByServiceIdAndName(string serviceId, string ruleConstraintValueMapName) {
            object[] results = this.Invoke("GetRuleConstraintValueMapByServiceIdAndName", new object[] {
                        serviceId,
                        ruleConstraintValueMapName});
            return ((RuleConstraintValueMap)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/AddRuleset", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public void AddRuleset(RulesetData ruleset) {
            this.Invoke("AddRuleset", new object[] {
                        ruleset});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/AddRuleConstraintValueMap", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public void AddRuleConstraintValueMap(RuleConstraintValueMap ruleConstraintValueMap) {
            this.Invoke("AddRuleConstraintValueMap", new object[] {
                        ruleConstraintValueMap});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/UpdateRuleset", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public void UpdateRuleset(RulesetData ruleset) {
            this.Invoke("UpdateRuleset", new object[] {
                        ruleset});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/UpdateRuleConstraintValueMap", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public void UpdateRuleConstraintValueMap(RuleConstraintValueMap ruleConstraintValueMap) {
            this.Invoke("UpdateRuleConstraintValueMap", new object[] {
                        ruleConstraintValueMap});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/DeleteRuleset", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public void DeleteRuleset(string rulesetId) {
            this.Invoke("DeleteRuleset", new object[] {
                        rulesetId});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/DeleteRuleConstraintValueMap", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public void DeleteRuleConstraintValueMap(string ruleConstraintValueMapId) {
            this.Invoke("DeleteRuleConstraintValueMap", new object[] {
                        ruleConstraintValueMapId});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/AddEmailTemplate", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public string AddEmailTemplate(string sessionId, EmailTemplate emailTemplate) {
            object[] results = this.Invoke("AddEmailTemplate", new object[] {
                        sessionId,
                        emailTemplate});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/UpdateEmailTemplate", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public void UpdateEmailTemplate(string sessionId, EmailTemplate emailTemplate) {
            this.Invoke("UpdateEmailTemplate", new object[] {
                        sessionId,
                        emailTemplate});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/DeleteEmailTemplate", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public void DeleteEmailTemplate(string sessionId, string emailTemplateId) {
            this.Invoke("DeleteEmailTemplate", new object[] {
                        sessionId,
                        emailTemplateId});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/GetEmailTemplateById", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public EmailTemplate GetEmailTemplateById(string sessionId, string emailTemplateId) {
            object[] results = this.Invoke("GetEmailTemplateById", new object[] {
                        sessionId,
                        emailTemplateId});
            return ((EmailTemplate)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/GetEmailTemplateByName", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public EmailTemplate GetEmailTemplateByName(string emailTemplateName) {
            object[] results = this.Invoke("GetEmailTemplateByName", new object[] {
                        emailTemplateName});
            return ((EmailTemplate)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/ListEmailTemplatesForService", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public EmailTemplate[] ListEmailTemplatesForService(string sessionId, string serviceId) {
            object[] results = this.Invoke("ListEmailTemplatesForService", new object[] {
                        sessionId,
                        serviceId});
            return ((EmailTemplate[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.WebMethodAttribute(MessageName="ListEmailTemplatesForService1")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/ListEmailTemplatesForServiceNoSessionId", RequestElementName="ListEmailTemplatesForServiceNoSessionId", RequestNamespace="http://garrenia.com/ensemble", ResponseElementName="ListEmailTemplatesForServiceNoSessionIdResponse", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArray("ListEmailTemplatesForServiceNoSessionIdResult")]
        [LogTraceExtension()]
        public EmailTemplate[] ListEmailTemplatesForService(string serviceId) {
            object[] results = this.Invoke("ListEmailTemplatesForService1", new object[] {
                        serviceId});
            return ((EmailTemplate[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/ListEmailTemplatesForServiceAndDataEventTypeNoSess" +
            "ionId", RequestElementName="ListEmailTemplatesForServiceAndDataEventTypeNoSessionId", RequestNamespace="http://garrenia.com/ensemble", ResponseElementName="ListEmailTemplatesForServiceAndDataEventTypeNoSessionIdResponse", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArray("ListEmailTemplatesForServiceAndDataEventTypeNoSessionIdResult")]
        [LogTraceExtension()]
        public EmailTemplate[] ListEmailTemplatesForServiceAndDataEventType(string serviceId, int dataEventType) {
            object[] results = this.Invoke("ListEmailTemplatesForServiceAndDataEventType", new object[] {
                        serviceId,
                        dataEventType});
            return ((EmailTemplate[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/ListAllRulesActionMappings", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public RuleActionMapping[] ListAllRulesActionMappings() {
            object[] results = this.Invoke("ListAllRulesActionMappings", new object[0]);
            return ((RuleActionMapping[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/AddRuleActionMapping", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public string AddRuleActionMapping(string sessionID, RuleActionMapping ruleActionMapping) {
            object[] results = this.Invoke("AddRuleActionMapping", new object[] {
                        sessionID,
                        ruleActionMapping});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/UpdateRuleActionMapping", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public void UpdateRuleActionMapping(string sessionID, RuleActionMapping ruleActionMapping) {
            this.Invoke("UpdateRuleActionMapping", new object[] {
                        sessionID,
                        ruleActionMapping});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/DeleteRuleActionMapping", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public void DeleteRuleActionMapping(string sessionID, string mappingId) {
            this.Invoke("DeleteRuleActionMapping", new object[] {
                        sessionID,
                        mappingId});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/DeleteAllRuleActionMapping", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public void DeleteAllRuleActionMapping() {
            this.Invoke("DeleteAllRuleActionMapping", new object[0]);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/GetMappingIDByName", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public string GetMappingIDByName(string name) {
            object[] results = this.Invoke("GetMappingIDByName", new object[] {
                        name});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/GetRuleActionMapping", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public RuleActionMapping GetRuleActionMapping(string sessionID, string mappingId) {
            object[] results = this.Invoke("GetRuleActionMapping", new object[] {
                        sessionID,
                        mappingId});
            return ((RuleActionMapping)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/GetRuleActionMappingByService", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public RuleActionMapping[] GetRuleActionMappingByService(string sessionID, string serviceId) {
            object[] results = this.Invoke("GetRuleActionMappingByService", new object[] {
                        sessionID,
                        serviceId});
            return ((RuleActionMapping[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/AddRuleActionMappingValues", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public string AddRuleActionMappingValues(string sessionID, RuleActionMappingValues ruleActionMappingValues) {
            object[] results = this.Invoke("AddRuleActionMappingValues", new object[] {
                        sessionID,
                        ruleActionMappingValues});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/UpdateRuleActionMappingValues", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public void UpdateRuleActionMappingValues(string sessionID, RuleActionMappingValues ruleActionMappingValues) {
            this.Invoke("UpdateRuleActionMappingValues", new object[] {
                        sessionID,
                        ruleActionMappingValues});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/DeleteRuleActionMappingValues", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public void DeleteRuleActionMappingValues(string sessionID, string mappingValueId) {
            this.Invoke("DeleteRuleActionMappingValues", new object[] {
                        sessionID,
                        mappingValueId});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/GetRuleActionMappingValues", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public RuleActionMappingValues[] GetRuleActionMappingValues(string sessionID, string mappingId) {
            object[] results = this.Invoke("GetRuleActionMappingValues", new object[] {
                        sessionID,
                        mappingId});
            return ((RuleActionMappingValues[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/GetRuleActionMappingValueByMappingValueID", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public RuleActionMappingValues GetRuleActionMappingValueByMappingValueID(string sessionID, string mappingValueId) {
            object[] results = this.Invoke("GetRuleActionMappingValueByMappingValueID", new object[] {
                        sessionID,
                        mappingValueId});
            return ((RuleActionMappingValues)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/GetAllRulesActionMappingsValues", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public RuleActionMappingValues[] GetAllRulesActionMappingsValues(string sessionID) {
            object[] results = this.Invoke("GetAllRulesActionMappingsValues", new object[] {
                        sessionID});
            return ((RuleActionMappingValues[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/GetAllRulesActionMappingByKey", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public RuleActionMappingValues GetAllRulesActionMappingByKey(string sessionID, string mappingId, string key1) {
            object[] results = this.Invoke("GetAllRulesActionMappingByKey", new object[] {
                        sessionID,
                        mappingId,
                        key1});
            return ((RuleActionMappingValues)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://garrenia.com/ensemble/GetAllRulesActionMappingByKeys", RequestNamespace="http://garrenia.com/ensemble", ResponseNamespace="http://garrenia.com/ensemble", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [LogTraceExtension()]
        public RuleActionMappingValues GetAllRulesActionMappingByKeys(string sessionID, string mappingId, string key1, string key2) {
            object[] results = this.Invoke("GetAllRulesActionMappingByKeys", new object[] {
                        sessionID,
                        mappingId,
                        key1,
                        key2});
            return ((RuleActionMappingValues)(results[0]));
        }
    }
}
