/*
 * Asks the service desk data service for the SLA requirements that apply to an incident and
 * reconciles them with the SLA already on the incident. Run reads the incident, URL, timeout and
 * optional security token from the inherited inputs, builds a proxy, and compares the returned SLA
 * name with the incident's current one. A matching name leaves the incident untouched, a missing
 * SLA gets a fresh one, and a different name re-times the existing levels while keeping the work
 * start date. The incident goes to the inherited result variable and a bool flag goes to
 * SLAChangedResult, which the stream and added-data overrides persist and declare.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities;
using LogicBase.Framework;
using SD.Components.ServiceDeskDataServices;
using SD.DataTypesCore.Data.Incident;

namespace SD.Components.DB
{
    /// <summary>
    /// Component for settup SLA requirements
    /// </summary>
    [Serializable]
    [ComponentCategory("ServiceDesk.Data.Incidents")]
    [PropertyPageJoin("Configuration", new string[] { "relative url", "headers", "inputs", "outputs" })]
    [PropertyPageJoin("Security", new string[] { "Client Credentials", "Service Credentials", "Request", "Response", "Fault", "More Security" })]
    [PropertyPageJoin("Advanced", new string[] { "Others" })]
    [PropertyPageJoin("Directory Service", new string[] { "Session" })]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [PropertyPageOrder(new string[] { "Configuration", "Advanced", "Settings" })]
    [BrarezaPublisher]
    public class CheckAndChangeSLARequirementsComponent : SetupSLARequirementsComponent
    {
        #region Constructor

        public CheckAndChangeSLARequirementsComponent()
        {
        }

        #endregion

        #region Fields

        /// <summary>
        /// The variable name that will hold whether the SLA was changed
        /// </summary>
        protected string _SLAChangedResult
            = "SLAWasChanged";

        #endregion

        #region Properties

        /// <summary>
        /// The variable name that will hold whether the SLA was changed
        /// </summary>
        [VariableType(typeof(bool), false, true), StringNotEmptyRule,
        Category("outputs"), Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string SLAChangedResult
        {
            get { return _SLAChangedResult; }
            set
            {
                _SLAChangedResult = value;
                IsValid(true);
            }
        }

        #endregion

        #region Overrides
        // When the service returns no requirements, Run writes nothing to the data, so neither the
        // result nor the flag is set. The flag is true only on the reconfigure path; both a new
        // SLA and an unchanged name report false.
        public override void Run(IData data)
        {
            try
            {
                Brareza.ServiceDesk.Data.ServiceDeskIncident incident = (Brareza.ServiceDesk.Data.ServiceDeskIncident)Incident.GetValue(data);

                if (IsDebugEnabled)
                {
                    if (incident != null)
                    {
                        LogDebug(data, string.Format("Param {0} of type = {1} and value = {2}", "Incident", typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident), incident));
                    }
                    else
                    {
                        LogDebug(data, string.Format("Param {0} of type = {1} and value is NULL", "Incident", typeof(Brareza.ServiceDesk.Data.ServiceDeskIncident)));
                    }
                }

                string url = (string)Url.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Url = " + url);
                }

                int timeout = (int)Timeout.GetValue(data);
                if (IsDebugEnabled)
                {
                    LogDebug(data, "Timeout = " + timeout);
                }

                // Stays null unless the security token input is filled in, in which case the proxy
                // is built with a null token.
                LogicBase.Components.Default.Security.ProxySecurityToken securityToken = null;

                if (_securityToken.IsFilledIn())
                    securityToken = (LogicBase.Components.Default.Security.ProxySecurityToken)_securityToken.GetValue(data);

                // A proxy is created on each run and gets the URL and timeout read above before
                // the call is made.
                SD.Components.ServiceDeskDataServices.ServiceDeskDataServices dataServices = (SD.Components.ServiceDeskDataServices.ServiceDeskDataServices)LogicBase.Core.Utilities.ProxyFactory.GetProxy(typeof(SD.Components.ServiceDeskDataServices.ServiceDeskDataServices), securityToken);
                dataServices.Url = url;
                dataServices.Timeout = timeout;

                SLARequirements requirements = dataServices.SetupSLARequirements(incident);

                if (log.IsDebugEnabled)
                    log.LogDebug(this, "Acquired SLA from server. Checking to see if SLA is the same as what is currently on incident.");

                bool slaChanged = false;

                if (requirements != null)
                {
                    // An unchanged name means an unchanged SLA: the method writes the incident and
                    // a false changed flag, and returns.
                    if (incident.SLA != null && !string.IsNullOrEmpty(incident.SLA.SlaName))
                        if (incident.SLA.SlaName == requirements.Name)
                        {
                            log.LogDebug(this, "SLA is not changed, making no changes, just returning.");
                            data[this._Result] = incident;
                            data[this._SLAChangedResult] = slaChanged;
                            return; //Nothing changed, just return.
                        }

                    //SLA not the same as preexisting.  
                    //continue as before.

                    if (incident.SLA == null || string.IsNullOrEmpty(incident.SLA.SlaName))
                        //Just make a new one.
                    {
                        log.LogDebug(this, "SLA is new.");
                        // This branch is also taken when incident.SLA is null; the incident then
                        // gets a new SLA first.
                        if (incident.SLA == null)
                            incident.SLA = new SLA();
                        // For a new SLA, the work start is set to the current local time. Each
                        // level from the requirements is then added with its external id, and the
                        // starting level is made current.
                        incident.SLA.SetOverallTimeSpans(requirements.WarnTimeSpan, requirements.LateTimeSpan);
                        incident.SLA.SlaName = requirements.Name;
                        incident.SLA.SlaExternalId = requirements.SlaExternalId;
                        incident.SLA.WorkStartedDate = DateTime.Now; //Internal
                        foreach (SLALevelRequirement level in requirements.Levels)
                        {
                            incident.SLA.SetTimeSpansForLevel(level.LevelName, level.WarnTimeSpan, level.LateTimeSpan, level.ExernalID);
                        }
                        incident.SLA.SetLevelAsCurrent(requirements.StartingLevel, false);
                    }
                    else //If not new, need to do modification.
                    {
                        // Example: the incident is on SLA A with levels L1 and L3, both Current
                        // and unsatisfied, and the server returns SLA B with levels L1 and L2.
                        // Both old levels become Pending. L1 is found, turns Current again and
                        // gets the new spans. L2 is created. L3 stays Pending.
                        slaChanged = true;

                        log.LogDebug(this, "SLA is different, must reconfigure all dates and times.");

                        //Reconfigure SLA
                        //All with new time spans, preserve WorkStartedPorperty.

                        //0) Get WorkStarted
                        DateTime oldWorked =  incident.SLA.WorkStartedDate;

                        //0a) Apply the new overall settings, keeping WorkStarted.
                        incident.SLA.SetOverallTimeSpans(requirements.WarnTimeSpan, requirements.LateTimeSpan);
                        incident.SLA.SlaName = requirements.Name;
                        incident.SLA.SlaExternalId = requirements.SlaExternalId;
                        // Writing the saved value back means that, unlike the new-SLA branch, the
                        // work start date is not reset to now.
                        incident.SLA.WorkStartedDate = oldWorked; //Internal

                        //Mark all current levels as pending.
                        foreach (SLAData currentLevel in incident.SLA.internalSlaData)
                        {
                            // Every Current level is parked as Pending first. A level only becomes
                            // Current again if the new requirements name it, so levels that the
                            // new SLA drops stay Pending.
                            if (currentLevel.Status == SLALevelStatus.Current)
                            {
                                currentLevel.Status = SLALevelStatus.Pending;
                            }
                        }
                        
                        //Now iterate through new levels, overwritting or creating.
                        foreach (SLALevelRequirement newLevel in requirements.Levels)
                        {
                            bool exists = false; //On current
                            // Levels are matched by exact name, and every stored level with that
                            // name is updated, not just the first one.
                            foreach (SLAData currentLevel in incident.SLA.internalSlaData)
                            {
                                if (currentLevel.LevelName == newLevel.LevelName) //Exists on current
                                {
                                    //1) Levels that still exist become current again.

                                    exists = true;
                                    // Any Pending level named in the requirements becomes Current
                                    // here, including one that was already Pending before the
                                    // reset above.
                                    if (currentLevel.Status == SLALevelStatus.Pending)
                                    {
                                        currentLevel.Status = SLALevelStatus.Current;
                                    }
                                    
                                    // A satisfied level is moved to Met and keeps its old time
                                    // spans, because continue skips the span update for it.
                                    if (currentLevel.Satisfied) //2) Does not change statisfied ones.
                                    {
                                        currentLevel.Status = SLALevelStatus.Met;
                                        continue;
                                    }
                                    currentLevel.SetTimeSpans(newLevel.WarnTimeSpan, newLevel.LateTimeSpan);
                                }
                            }
                            //3) Only creates nonexisting ones out of thin air.
                            if (!exists)
                            {
                                // New names are added through the SLA itself, which also records
                                // the level's external id.
                                incident.SLA.SetTimeSpansForLevel(newLevel.LevelName, newLevel.WarnTimeSpan, newLevel.LateTimeSpan, newLevel.ExernalID);
                            }
                        }
                    }
                    
                    //And finally make sure to bind it up!
                    log.LogDebug(this, "Setting the resulting data right on the incident.");
                    // The incident, its SLA and the SLA's levels are all flagged dirty before the
                    // incident is written to the result variable.
                    incident.MarkDirty();
                    incident.SLA.MarkDirty();
                    incident.SLA.MarkLevelsDirty();

                    data[this._Result] = incident;
                    data[this._SLAChangedResult] = slaChanged;
                }

                if (IsDebugEnabled)
                {
                    LogDebug(data, "done!");
                }
            }
            catch (Exception e)
            {
                if (IsErrorEnabled)
                {
                    LogError(data, "Exception at Run method with message :" + e.Message);
                }
                // Only the message is logged; throw without an argument rethrows the same
                // exception with its original stack trace.
                throw;
            }
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);

            // This key must match the one read in ReadFromStream, and base state is written first
            // and read first so both sides stay in the same order.
            stream.AddValue("_slaChangedResult", _SLAChangedResult);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);

            _SLAChangedResult = stream.GetString("_slaChangedResult");
        }

        public override DataDefinition[] GetAddedData()
        {
            List<DataDefinition> list = new List<DataDefinition>();

            list.AddRange(base.GetAddedData());

            // Declares the flag as a bool output, under whatever name is configured, next to the
            // outputs the base declares.
            list.Add(new DataDefinition(_SLAChangedResult, typeof(bool)));

            return list.ToArray();
        }
        #endregion

    }
}
