/*
 * Exercises the rules data service components through Flow.Step against a host built by
 * Services.CreateHost, whose service URL is fixed once after start. One IData holder per test
 * instance carries each step's Result into later steps and assertions. Each test walks a lifecycle
 * of add, update, read back by different keys, list, delete and check for absence. Record XML goes
 * into set elements raw, carrying the Tl default namespace. The list assertions expect only
 * records added earlier in the same test, and xUnit gives every test its own instance and host.
 */
using System;
using System.IO;
using LogicBase.Core.Data;
using RulesDataServiceDynamicService;
using Servers;
using Servers.Rules;
using Servers.Soap;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>Part 004 (jobs J01–J06) against the in-process rules data service replacement.</summary>
    public class RulesTests : IDisposable
    {
        /// <summary>
        /// Default-namespace attribute placed on every record root element passed to the
        /// components.
        /// </summary>
        private const string Tl = "xmlns=\"http://transparentlogic.com/ensemble\"";
        private readonly SoapHost host;
        private readonly string url;
        private readonly IData data = new DataHolder();

        public RulesTests()
        {
            host = Services.CreateHost(0, Path.GetTempPath());
            host.Start();
            // Computed after Start, from the started host's BaseUrl.
            url = host.BaseUrl + RulesDataServiceServer.ServicePath;
        }

        public void Dispose()
        {
            host.Dispose();
        }

        /// <summary>
        /// Builds the type name in the RulesDataServiceDynamicService assembly and puts the Url set
        /// ahead of the caller's sets. The step's outcome is discarded, and failures surface as
        /// exceptions.
        /// </summary>
        private void Run(string component, string sets)
        {
            Flow.Step(data, "RulesDataServiceDynamicService." + component + ", RulesDataServiceDynamicService", "<set name=\"Url\">" + url + "</set>" + sets);
        }

        private static string Set(string name, string value)
        {
            return "<set name=\"" + name + "\">" + value + "</set>";
        }

        [Fact]
        public void J01_LoginGivesSessionAndRefusesWrongPassword()
        {
            // A correct password writes a non-empty session token to session.
            Run("LoginUserComponent", Set("userEmail", "ann@example.org") + Set("password", "ann-secret") + Set("Result", "session"));
            Assert.False(string.IsNullOrEmpty((string)data["session"]));
            // A wrong password throws, and the message must contain "Login failed".
            Exception refused = Assert.ThrowsAny<Exception>(() => Run("LoginUserComponent", Set("userEmail", "ann@example.org") + Set("password", "nope")));
            Assert.Contains("Login failed", refused.Message);
        }

        [Fact]
        public void J02_RulesetsAreAddedFoundListedUpdatedAndDeleted()
        {
            // R1 carries an event type and R2 does not, so both forms of the record are accepted.
            Run("AddRulesetComponent", Set("ruleset", "<RulesetData " + Tl + "><RulesetId>R1</RulesetId><RulesetName>Escalate</RulesetName><ServiceId>S1</ServiceId><RulesetDataEventType>TaskCreated</RulesetDataEventType></RulesetData>"));
            Run("AddRulesetComponent", Set("ruleset", "<RulesetData " + Tl + "><RulesetId>R2</RulesetId><RulesetName>Notify</RulesetName><ServiceId>S2</ServiceId></RulesetData>"));
            // The update is matched by RulesetId and replaces the stored record with one that has
            // a description.
            Run("UpdateRulesetComponent", Set("ruleset", "<RulesetData " + Tl + "><RulesetId>R1</RulesetId><RulesetName>Escalate</RulesetName><ServiceId>S1</ServiceId><Description>changed</Description></RulesetData>"));
            Run("GetRulesetByRulesetIdComponent", Set("rulesetId", "R1") + Set("Result", "byId"));
            Assert.Equal("changed", ((RulesetData)data["byId"]).Description);
            Run("GetRulesetByRulesetNameComponent", Set("rulesetName", "Notify") + Set("Result", "byName"));
            Assert.Equal("R2", ((RulesetData)data["byName"]).RulesetId);
            Run("GetRulesetByRulesetNameAndServiceIdComponent", Set("rulesetName", "Escalate") + Set("serviceId", "S1") + Set("Result", "byBoth"));
            Assert.Equal("R1", ((RulesetData)data["byBoth"]).RulesetId);
            // Only R2 belongs to service S2.
            Run("ListRulesetsForServiceIdComponent", Set("serviceId", "S2") + Set("Result", "forService"));
            Assert.Equal(new[] { "R2" }, Array.ConvertAll((RulesetData[])data["forService"], r => r.RulesetId));
            Run("DeleteRulesetComponent", Set("rulesetId", "R2"));
            Run("ListAllRulesetsComponent", Set("Result", "all"));
            // After deleting R2, listing all rulesets leaves only R1.
            Assert.Equal(new[] { "R1" }, Array.ConvertAll((RulesetData[])data["all"], r => r.RulesetId));
        }

        [Fact]
        public void J03_ConstraintValueMaps()
        {
            Run("AddRuleConstraintValueMapComponent", Set("ruleConstraintValueMap", "<RuleConstraintValueMap " + Tl + "><RuleConstraintValueMapId>M1</RuleConstraintValueMapId><ValueMapName>Priorities</ValueMapName><ServiceId>S1</ServiceId><ValueMapData>1,2</ValueMapData></RuleConstraintValueMap>"));
            // The update is matched by map ID and extends the value data from "1,2" to "1,2,3".
            Run("UpdateRuleConstraintValueMapComponent", Set("ruleConstraintValueMap", "<RuleConstraintValueMap " + Tl + "><RuleConstraintValueMapId>M1</RuleConstraintValueMapId><ValueMapName>Priorities</ValueMapName><ServiceId>S1</ServiceId><ValueMapData>1,2,3</ValueMapData></RuleConstraintValueMap>"));
            Run("GetRuleConstraintValueMapByServiceIdAndNameComponent", Set("serviceId", "S1") + Set("ruleConstraintValueMapName", "Priorities") + Set("Result", "map"));
            Assert.Equal("1,2,3", ((RuleConstraintValueMap)data["map"]).ValueMapData);
            Run("DeleteRuleConstraintValueMapComponent", Set("ruleConstraintValueMapId", "M1"));
            // CanReturnNull lets a lookup of the deleted map write null to gone instead of
            // throwing.
            Run("GetRuleConstraintValueMapByIdComponent", Set("ruleConstraintValueMapId", "M1") + Set("CanReturnNull", "true") + Set("Result", "gone"));
            Assert.Null(data["gone"]);
        }

        [Fact]
        public void J04_EmailTemplates()
        {
            // Add returns the generated template ID in id. Update, get and delete all use that ID,
            // and "s" stands as the session value throughout.
            Run("AddEmailTemplateComponent", Set("sessionId", "s") + Set("emailTemplate", "<EmailTemplate " + Tl + "><ServiceID>S1</ServiceID><TemplateName>Closed</TemplateName><Subject>Done</Subject><RulesetDataEventType>TaskCompleted</RulesetDataEventType></EmailTemplate>") + Set("Result", "id"));
            string id = (string)data["id"];
            // The update must carry the generated EmailTemplateID to target the same template.
            Run("UpdateEmailTemplateComponent", Set("sessionId", "s") + Set("emailTemplate", "<EmailTemplate " + Tl + "><EmailTemplateID>" + id + "</EmailTemplateID><ServiceID>S1</ServiceID><TemplateName>Closed</TemplateName><Subject>Finished</Subject><RulesetDataEventType>TaskCompleted</RulesetDataEventType></EmailTemplate>"));
            Run("GetEmailTemplateByIdComponent", Set("sessionId", "s") + Set("emailTemplateId", id) + Set("Result", "byId"));
            Assert.Equal("Finished", ((EmailTemplate)data["byId"]).Subject);
            Run("GetEmailTemplateByNameComponent", Set("emailTemplateName", "Closed") + Set("Result", "byName"));
            Assert.Equal(id, ((EmailTemplate)data["byName"]).EmailTemplateID);
            Run("ListEmailTemplatesForServiceComponent", Set("sessionId", "s") + Set("serviceId", "S1") + Set("Result", "list"));
            // The "0" variant lists by service without a sessionId.
            Run("ListEmailTemplatesForServiceComponent0", Set("serviceId", "S1") + Set("Result", "list0"));
            // The event type is sent as the integer value of DataEventType.TaskCompleted.
            Run("ListEmailTemplatesForServiceAndDataEventTypeComponent", Set("serviceId", "S1") + Set("dataEventType", ((int)DataEventType.TaskCompleted).ToString()) + Set("Result", "byEvent"));
            // With no event type given, no template is expected to match.
            Run("ListEmailTemplatesForServiceAndDataEventTypeComponent", Set("serviceId", "S1") + Set("Result", "noEvent"));
            Assert.Single((EmailTemplate[])data["list"]);
            Assert.Single((EmailTemplate[])data["list0"]);
            Assert.Single((EmailTemplate[])data["byEvent"]);
            Assert.Empty((EmailTemplate[])data["noEvent"]);
            Run("DeleteEmailTemplateComponent", Set("sessionId", "s") + Set("emailTemplateId", id));
            // After deleting the template, the service has no templates left.
            Run("ListEmailTemplatesForServiceComponent0", Set("serviceId", "S1") + Set("Result", "list0"));
            Assert.Empty((EmailTemplate[])data["list0"]);
        }

        [Fact]
        public void J05_RuleActionMappings()
        {
            // Add returns the generated mapping ID in id, and lookup by name must return the same
            // ID.
            Run("AddRuleActionMappingComponent", Set("sessionID", "s") + Set("ruleActionMapping", "<RuleActionMapping " + Tl + "><CreatedBy>ann</CreatedBy><ServiceID>S1</ServiceID><DataMappingName>Route</DataMappingName></RuleActionMapping>") + Set("Result", "id"));
            string id = (string)data["id"];
            Run("GetMappingIDByNameComponent", Set("name", "Route") + Set("Result", "found"));
            Assert.Equal(id, data["found"]);
            // The update is keyed by MappingID and changes CreatedBy.
            Run("UpdateRuleActionMappingComponent", Set("sessionID", "s") + Set("ruleActionMapping", "<RuleActionMapping " + Tl + "><CreatedBy>bob</CreatedBy><MappingID>" + id + "</MappingID><ServiceID>S1</ServiceID><DataMappingName>Route</DataMappingName></RuleActionMapping>"));
            Run("GetRuleActionMappingComponent", Set("sessionID", "s") + Set("mappingId", id) + Set("Result", "mapping"));
            Assert.Equal("bob", ((RuleActionMapping)data["mapping"]).CreatedBy);
            Run("GetRuleActionMappingByServiceComponent", Set("sessionID", "s") + Set("serviceId", "S1") + Set("Result", "byService"));
            Assert.Single((RuleActionMapping[])data["byService"]);
            Run("DeleteRuleActionMappingComponent", Set("sessionID", "s") + Set("mappingId", id));
            // After the first mapping is deleted, a bare mapping named Other is added, so the full
            // list holds only it.
            Run("AddRuleActionMappingComponent", Set("sessionID", "s") + Set("ruleActionMapping", "<RuleActionMapping " + Tl + "><DataMappingName>Other</DataMappingName></RuleActionMapping>"));
            Run("ListAllRulesActionMappingsComponent", Set("Result", "all"));
            Assert.Equal(new[] { "Other" }, Array.ConvertAll((RuleActionMapping[])data["all"], m => m.DataMappingName));
            // Takes no inputs besides Url and removes every mapping, leaving an empty list.
            Run("DeleteAllRuleActionMappingComponent", "");
            Run("ListAllRulesActionMappingsComponent", Set("Result", "all"));
            Assert.Empty((RuleActionMapping[])data["all"]);
        }

        [Fact]
        public void J06_MappingValues()
        {
            Run("AddRuleActionMappingComponent", Set("sessionID", "s") + Set("ruleActionMapping", "<RuleActionMapping " + Tl + "><DataMappingName>Route</DataMappingName></RuleActionMapping>") + Set("Result", "mapping"));
            string mapping = (string)data["mapping"];
            // {0} takes an optional MappingValueID element (empty on add), {1} fills Key2 and {2}
            // fills Value. Key1 is always Priority.
            string value = "<RuleActionMappingValues " + Tl + "><MappingID>" + mapping + "</MappingID>{0}<Key1>Priority</Key1><Key2>{1}</Key2><Value>{2}</Value></RuleActionMappingValues>";
            Run("AddRuleActionMappingValuesComponent", Set("sessionID", "s") + Set("ruleActionMappingValues", string.Format(value, "", "High", "Tier1")) + Set("Result", "v1"));
            Run("AddRuleActionMappingValuesComponent", Set("sessionID", "s") + Set("ruleActionMappingValues", string.Format(value, "", "Low", "Tier3")) + Set("Result", "v2"));
            string v1 = (string)data["v1"];
            // Passing v1 as MappingValueID updates that value from Tier1 to Tier2 instead of
            // adding a third.
            Run("UpdateRuleActionMappingValuesComponent", Set("sessionID", "s") + Set("ruleActionMappingValues", string.Format(value, "<MappingValueID>" + v1 + "</MappingValueID>", "High", "Tier2")));
            Run("GetRuleActionMappingValueByMappingValueIDComponent", Set("sessionID", "s") + Set("mappingValueId", v1) + Set("Result", "one"));
            Assert.Equal("Tier2", ((RuleActionMappingValues)data["one"]).Value);
            // Priority and Low together select the second value, Tier3.
            Run("GetAllRulesActionMappingByKeysComponent", Set("sessionID", "s") + Set("mappingId", mapping) + Set("key1", "Priority") + Set("key2", "Low") + Set("Result", "byKeys"));
            Assert.Equal("Tier3", ((RuleActionMappingValues)data["byKeys"]).Value);
            // With only key1 given, one record is returned, and only its Key1 is checked.
            Run("GetAllRulesActionMappingByKeyComponent", Set("sessionID", "s") + Set("mappingId", mapping) + Set("key1", "Priority") + Set("Result", "byKey"));
            Assert.Equal("Priority", ((RuleActionMappingValues)data["byKey"]).Key1);
            Run("GetRuleActionMappingValuesComponent", Set("sessionID", "s") + Set("mappingId", mapping) + Set("Result", "values"));
            Assert.Equal(2, ((RuleActionMappingValues[])data["values"]).Length);
            Run("DeleteRuleActionMappingValuesComponent", Set("sessionID", "s") + Set("mappingValueId", v1));
            // After v1 is deleted, only the Tier3 value remains.
            Run("GetAllRulesActionMappingsValuesComponent", Set("sessionID", "s") + Set("Result", "all"));
            Assert.Equal(new[] { "Tier3" }, Array.ConvertAll((RuleActionMappingValues[])data["all"], v => v.Value));
        }

        [Fact]
        public void NullResultIsRefusedUnlessAllowedAndIgnoredUsageSendsNull()
        {
            Run("AddRulesetComponent", Set("ruleset", "<RulesetData " + Tl + "><RulesetId>R9</RulesetId><RulesetName>Nine</RulesetName></RulesetData>"));
            // A lookup that finds nothing throws "Null return is not allowed" unless CanReturnNull
            // is set.
            Exception refused = Assert.ThrowsAny<Exception>(() => Run("GetRulesetByRulesetNameComponent", Set("rulesetName", "missing") + Set("Result", "r")));
            Assert.Equal("Null return is not allowed", refused.Message);
            Run("GetRulesetByRulesetNameComponent", Set("rulesetName", "missing") + Set("CanReturnNull", "true") + Set("Result", "r"));
            Assert.Null(data["r"]);
            // With usage Ignore the name is not sent, so the configured name "Nine" finds nothing.
            Run("GetRulesetByRulesetNameComponent", Set("Usage_Input_rulesetName", "Ignore") + Set("rulesetName", "Nine") + Set("CanReturnNull", "true") + Set("Result", "ignored"));
            Assert.Null(data["ignored"]);
            // With no Usage override the name is sent, and it finds R9.
            Run("GetRulesetByRulesetNameComponent", Set("rulesetName", "Nine") + Set("Result", "sent"));
            Assert.Equal("R9", ((RulesetData)data["sent"]).RulesetId);
        }
    }
}
