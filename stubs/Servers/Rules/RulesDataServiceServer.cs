// Stands in for the rules data service (/ProcessManager/RulesEngine/RulesDataService.asmx) that part 004's proxy calls; keeps what it is sent in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using RulesDataServiceDynamicService;
using Servers.Portal;
using Servers.Soap;

namespace Servers.Rules
{
    public class RulesDataServiceServer
    {
        public const string ServicePath = "/ProcessManager/RulesEngine/RulesDataService.asmx";
        public const string Namespace = "http://garrenia.com/ensemble";

        readonly PortalDirectory directory;
        readonly Table<RulesetData> rulesets = new Table<RulesetData>(r => r.RulesetId, (r, id) => r.RulesetId = id);
        readonly Table<RuleConstraintValueMap> valueMaps = new Table<RuleConstraintValueMap>(m => m.RuleConstraintValueMapId, (m, id) => m.RuleConstraintValueMapId = id);
        readonly Table<EmailTemplate> templates = new Table<EmailTemplate>(t => t.EmailTemplateID, (t, id) => t.EmailTemplateID = id);
        readonly Table<RuleActionMapping> mappings = new Table<RuleActionMapping>(m => m.MappingID, (m, id) => m.MappingID = id);
        readonly Table<RuleActionMappingValues> mappingValues = new Table<RuleActionMappingValues>(v => v.MappingValueID, (v, id) => v.MappingValueID = id);

        // Sign-in uses the portal's user directory (data/users.xml).
        public RulesDataServiceServer(PortalDirectory directory)
        {
            this.directory = directory;
        }

        static bool Same(string a, string b)
        {
            return PortalDirectory.Same(a, b);
        }

        public string LoginUser(string userEmail, string password)
        {
            return directory.Login(userEmail, password);
        }

        public RulesetData[] ListRulesetsForServiceId(string serviceId)
        {
            return rulesets.Where(r => Same(r.ServiceId, serviceId));
        }

        public RulesetData[] ListAllRulesets()
        {
            return rulesets.Where(r => true);
        }

        public RulesetData GetRulesetByRulesetId(string rulesetId)
        {
            return rulesets.Find(rulesetId);
        }

        public RulesetData GetRulesetByRulesetName(string rulesetName)
        {
            return rulesets.First(r => Same(r.RulesetName, rulesetName));
        }

        public RulesetData GetRulesetByRulesetNameAndServiceId(string rulesetName, string serviceId)
        {
            return rulesets.First(r => Same(r.RulesetName, rulesetName) && Same(r.ServiceId, serviceId));
        }

        public RuleConstraintValueMap GetRuleConstraintValueMapById(string ruleConstraintValueMapId)
        {
            return valueMaps.Find(ruleConstraintValueMapId);
        }

        public RuleConstraintValueMap GetRuleConstraintValueMapByServiceIdAndName(string serviceId, string ruleConstraintValueMapName)
        {
            return valueMaps.First(m => Same(m.ServiceId, serviceId) && Same(m.ValueMapName, ruleConstraintValueMapName));
        }

        public void AddRuleset(RulesetData ruleset)
        {
            rulesets.Add(ruleset);
        }

        public void AddRuleConstraintValueMap(RuleConstraintValueMap ruleConstraintValueMap)
        {
            valueMaps.Add(ruleConstraintValueMap);
        }

        public void UpdateRuleset(RulesetData ruleset)
        {
            rulesets.Update(ruleset);
        }

        public void UpdateRuleConstraintValueMap(RuleConstraintValueMap ruleConstraintValueMap)
        {
            valueMaps.Update(ruleConstraintValueMap);
        }

        public void DeleteRuleset(string rulesetId)
        {
            rulesets.Delete(r => Same(r.RulesetId, rulesetId));
        }

        public void DeleteRuleConstraintValueMap(string ruleConstraintValueMapId)
        {
            valueMaps.Delete(m => Same(m.RuleConstraintValueMapId, ruleConstraintValueMapId));
        }

        public string AddEmailTemplate(string sessionId, EmailTemplate emailTemplate)
        {
            return templates.Add(emailTemplate);
        }

        public void UpdateEmailTemplate(string sessionId, EmailTemplate emailTemplate)
        {
            templates.Update(emailTemplate);
        }

        public void DeleteEmailTemplate(string sessionId, string emailTemplateId)
        {
            templates.Delete(t => Same(t.EmailTemplateID, emailTemplateId));
        }

        public EmailTemplate GetEmailTemplateById(string sessionId, string emailTemplateId)
        {
            return templates.Find(emailTemplateId);
        }

        public EmailTemplate GetEmailTemplateByName(string emailTemplateName)
        {
            return templates.First(t => Same(t.TemplateName, emailTemplateName));
        }

        public EmailTemplate[] ListEmailTemplatesForService(string sessionId, string serviceId)
        {
            return ListEmailTemplatesForService(serviceId);
        }

        [SoapOperation("ListEmailTemplatesForServiceNoSessionId")]
        public EmailTemplate[] ListEmailTemplatesForService(string serviceId)
        {
            return templates.Where(t => Same(t.ServiceID, serviceId));
        }

        [SoapOperation("ListEmailTemplatesForServiceAndDataEventTypeNoSessionId")]
        public EmailTemplate[] ListEmailTemplatesForServiceAndDataEventType(string serviceId, int dataEventType)
        {
            return templates.Where(t => Same(t.ServiceID, serviceId) && (int)t.RulesetDataEventType == dataEventType);
        }

        public RuleActionMapping[] ListAllRulesActionMappings()
        {
            return mappings.Where(m => true);
        }

        public string AddRuleActionMapping(string sessionID, RuleActionMapping ruleActionMapping)
        {
            return mappings.Add(ruleActionMapping);
        }

        public void UpdateRuleActionMapping(string sessionID, RuleActionMapping ruleActionMapping)
        {
            mappings.Update(ruleActionMapping);
        }

        public void DeleteRuleActionMapping(string sessionID, string mappingId)
        {
            mappings.Delete(m => Same(m.MappingID, mappingId));
            mappingValues.Delete(v => Same(v.MappingID, mappingId));
        }

        public void DeleteAllRuleActionMapping()
        {
            mappings.Delete(m => true);
            mappingValues.Delete(v => true);
        }

        public string GetMappingIDByName(string name)
        {
            RuleActionMapping mapping = mappings.First(m => Same(m.DataMappingName, name));
            return mapping == null ? null : mapping.MappingID;
        }

        public RuleActionMapping GetRuleActionMapping(string sessionID, string mappingId)
        {
            return mappings.Find(mappingId);
        }

        public RuleActionMapping[] GetRuleActionMappingByService(string sessionID, string serviceId)
        {
            return mappings.Where(m => Same(m.ServiceID, serviceId));
        }

        public string AddRuleActionMappingValues(string sessionID, RuleActionMappingValues ruleActionMappingValues)
        {
            return mappingValues.Add(ruleActionMappingValues);
        }

        public void UpdateRuleActionMappingValues(string sessionID, RuleActionMappingValues ruleActionMappingValues)
        {
            mappingValues.Update(ruleActionMappingValues);
        }

        public void DeleteRuleActionMappingValues(string sessionID, string mappingValueId)
        {
            mappingValues.Delete(v => Same(v.MappingValueID, mappingValueId));
        }

        public RuleActionMappingValues[] GetRuleActionMappingValues(string sessionID, string mappingId)
        {
            return mappingValues.Where(v => Same(v.MappingID, mappingId));
        }

        public RuleActionMappingValues GetRuleActionMappingValueByMappingValueID(string sessionID, string mappingValueId)
        {
            return mappingValues.Find(mappingValueId);
        }

        public RuleActionMappingValues[] GetAllRulesActionMappingsValues(string sessionID)
        {
            return mappingValues.Where(v => true);
        }

        public RuleActionMappingValues GetAllRulesActionMappingByKey(string sessionID, string mappingId, string key1)
        {
            return mappingValues.First(v => Same(v.MappingID, mappingId) && Same(v.Key1, key1));
        }

        public RuleActionMappingValues GetAllRulesActionMappingByKeys(string sessionID, string mappingId, string key1, string key2)
        {
            return mappingValues.First(v => Same(v.MappingID, mappingId) && Same(v.Key1, key1) && Same(v.Key2, key2));
        }

        // Rows of one kind in the order added, keyed by their id property; an added row without id gets a new Guid.
        sealed class Table<T> where T : class
        {
            readonly List<T> rows = new List<T>();
            readonly Func<T, string> getId;
            readonly Action<T, string> setId;

            public Table(Func<T, string> getId, Action<T, string> setId)
            {
                this.getId = getId;
                this.setId = setId;
            }

            public string Add(T row)
            {
                Check(row);
                lock (rows)
                {
                    if (string.IsNullOrEmpty(getId(row)))
                    {
                        setId(row, Guid.NewGuid().ToString());
                    }
                    else if (Find(getId(row)) != null)
                    {
                        throw new ArgumentException(typeof(T).Name + " '" + getId(row) + "' already exists.");
                    }
                    rows.Add(row);
                    return getId(row);
                }
            }

            public void Update(T row)
            {
                Check(row);
                lock (rows)
                {
                    int i = rows.FindIndex(r => Same(getId(r), getId(row)));
                    if (i < 0)
                    {
                        throw new ArgumentException(typeof(T).Name + " '" + getId(row) + "' not found.");
                    }
                    rows[i] = row;
                }
            }

            public void Delete(Predicate<T> match)
            {
                lock (rows)
                {
                    rows.RemoveAll(match);
                }
            }

            public T Find(string id)
            {
                return First(r => Same(getId(r), id));
            }

            public T First(Func<T, bool> match)
            {
                lock (rows)
                {
                    return rows.FirstOrDefault(match);
                }
            }

            public T[] Where(Func<T, bool> match)
            {
                lock (rows)
                {
                    return rows.Where(match).ToArray();
                }
            }

            static void Check(T row)
            {
                if (row == null)
                {
                    throw new ArgumentException("No " + typeof(T).Name + " given.");
                }
            }
        }
    }
}
