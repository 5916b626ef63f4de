/*
 * Lists the directory groups found through the context the base class builds, each paired with its
 * USNChanged value, and stores them as a GroupWithUSNChanged array. Run uses an empty
 * GroupPrincipal as the query-by-example filter. It reads each result's underlying DirectoryEntry
 * for the large-integer USN, which GetLongFromLargeInteger converts to a long. The outcome picks
 * one of three paths: Found when any group came back, Not Found for none, and Error with the
 * exception message stored. GetConnectionPaths and GetAddedData keep the designer's paths and
 * declared variables in line with these outcomes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using ActiveDs;
using LogicBase.Components.ActiveDirectory;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.PropertySheets;
using LogicBase.Framework;
using LogicBase.Framework.Licensing;

namespace SD.Components.ExchangeComponents.PMSync
{
    [ComponentName("Get Groups With USN Changed")]
    [ServiceContext("ServiceDesk")]
    public class GetGroupsWithUSNChanged : ADGroupAbstractComponent, IMultiPathDataAdded
    {
        // Constants
        private const string FOUND_PATH = "Found";
        /// <summary>
        /// These path names are returned by Run and listed by GetConnectionPaths, so the two must
        /// stay identical.
        /// </summary>
        private const string NOTFOUND_PATH = "Not Found";
        private const string ERROR_PATH = "Error";

        /// <summary>
        /// Limits the base class's visible properties to the output variable name.
        /// </summary>
        protected override ComponentProperties PropertiesToShow
        {
            get { return ComponentProperties.OutputVariableName; }
        }

        protected override bool ShowSearchType
        {
            get { return true; }
        }

        /// <summary>
        /// Gets or sets the path containing the output data
        /// </summary>
        /// <value>The variable name</value>
        [VariableType(typeof(GroupWithUSNChanged), true, true)]
        [DisplayName("Found Groups Variable Name")]
        public override string OutputVariableName
        {
            get
            {
                return base.OutputVariableName;
            }
            set
            {
                base.OutputVariableName = value;
            }
        }


        /// <summary>
        /// Method to run the component
        /// </summary>
        /// <param name="data">The runtime data</param>
        /// <returns>Returns the next path to follow</returns>
        public override string Run(IData data)
        {
            try
            {
                // A GroupPrincipal with no properties set matches any group, so the searcher
                // returns every group in the context.
                using (GroupPrincipal qbeUser = new GroupPrincipal(CreateContext(data)))
                {
                    using (PrincipalSearcher srch = new PrincipalSearcher(qbeUser))
                    {
                        PrincipalSearchResult<Principal> results = srch.FindAll();

                        List<GroupWithUSNChanged> lstGroup = new List<GroupWithUSNChanged>();

                        foreach (GroupPrincipal obj in results)
                        {
                            // For directory-backed principals the underlying object is a
                            // DirectoryEntry, which exposes the raw USNChanged attribute.
                            DirectoryEntry obEntry = (DirectoryEntry)obj.GetUnderlyingObject();

                            long USN;
                            // A missing attribute or a failed cast records -1 for that group
                            // instead of failing the whole search.
                            try
                            {
                                IADsLargeInteger usnChanged = (IADsLargeInteger)obEntry.Properties["USNChanged"].Value;

                                USN = GetLongFromLargeInteger(usnChanged);
                            }
                            catch
                            {
                                USN = -1;
                            }

                            // The group's Name is paired with its USN, or with -1 when the value
                            // could not be read.
                            lstGroup.Add(new GroupWithUSNChanged(obj.Name, USN));
                        }

                        // Store
                        data[OutputVariableName] = lstGroup.ToArray();


                        if (lstGroup.ToArray().Length > 0)
                            return FOUND_PATH;

                        return NOTFOUND_PATH;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including context creation or the search itself, is logged and its
                // message stored; nothing is rethrown, so the workflow continues on the Error
                // path.
                log.LogError(this, ex);

                data[ErrorMessageName] = ex.Message;

                return ERROR_PATH;
            }
        }

        /// <summary>
        /// Adds no state of its own, so both stream methods only pass through to the base class.
        /// </summary>
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
        }

        /// <summary>
        /// Method to retrieve the name of all connection paths
        /// </summary>
        /// <returns>Returns an array of all the paths connections</returns>
        public override string[] GetConnectionPaths()
        {
            return new string[] { FOUND_PATH, NOTFOUND_PATH, ERROR_PATH };
        }


        /// <summary>
        /// Method to get the data that will be added by this component to the current instance
        /// </summary>
        /// <param name="path">The path to retrieve for.</param>
        /// <returns>Returns the data added by this component to the current instance</returns>
        public DataDefinition[] GetAddedData(string path)
        {
            // Found and Not Found both declare the group array, while Error declares only the
            // error message string.
            if (path != ERROR_PATH)
                return new DataDefinition[]{new DataDefinition(
                OutputVariableName, 
                typeof(GroupWithUSNChanged),
                true)};

            return new DataDefinition[]{new DataDefinition(
                ErrorMessageName, 
                typeof(string))};

        }
        #region Helpers
        /// <summary>
        /// Puts the signed HighPart in the upper 32 bits and ORs in LowPart through a uint cast to
        /// avoid sign extension. For example, HighPart 1 and LowPart -1 give 4294967296 |
        /// 4294967295 = 8589934591, whereas without the cast the result would be -1.
        /// </summary>
        private static long GetLongFromLargeInteger(IADsLargeInteger Li)
        {
            long Result = Li.HighPart;
            Result <<= 32;
            Result |= (uint)Li.LowPart;
            return Result;
        }
        #endregion
    }
}
