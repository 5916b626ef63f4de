/*
 * Adds a Process Manager form task tied to a workflow tracking ID and writes the new task's ID
 * into an output variable. Properties set in the designer are saved by WriteToStream and restored
 * by ReadFromStream under matching keys. Run reads those fields, builds the task and its optional
 * response link, and resolves the person, group, permission and organizational unit assignments
 * through the user-management web service. It then submits everything in one AddTask call.
 * GetAddedData declares the output variable so later components can use it.
 */
using LogicBase.Framework;
using System;
using System.ComponentModel;
using System.Collections;
using LogicBase.Core;
using System.Drawing.Design;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Ensemble.UserMan;
using LogicBase.Core.Ensemble.WorkflowTasks;
using LogicBase.Components.Ensemble;
using LogicBase.Framework.Utilities;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Utilities;
using LogicBase.Components.Default;
using LogicBase.Components.Default.TaskSources;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.Data;
using System.Collections.Generic;

namespace SD.WorkflowExtensions.ProcessManager
{


	/// <summary>
	/// Used to add a task to Process Manager.
	/// </summary>
	[PropertyPageOrder("Service Url", "Task Information", "Task Assignments", "Task Response", "Interaction Setup")]
	[PropertyPageJoin("Interaction Setup", "data handling", "User Interaction", "Form Defaults")]
	[PropertyPageJoin("Task Information", "Service Url", "Task Information", "Task Assignments", "Task Response", "Component Configuration Setup", "Response Web Pages", "Task Response settings")]
	[SetupEnsemble]
    public class AddProcessActionTaskByTrackingID : AbstractSinglePathWorkflowTasksComponent, IAssignmentEditor
	{
		/// <summary>
		/// The four assignment sets are edited through the Task Assignments editors and expanded in
		/// Run. They start non-null, but ReadFromStream replaces each with whatever the stream
		/// holds under its key.
		/// </summary>
		AssignmentStructure groupAssignments = new AssignmentStructure();
		AssignmentStructure personAssignments = new AssignmentStructure();
		AssignmentStructure orgUnitAssignments = new AssignmentStructure();
		AssignmentStructure permissionAssignments = new AssignmentStructure();
		/// <summary>
		/// Stays null until the TaskName getter or ReadFromStream sets it. Run reads this field
		/// directly, not the getter.
		/// </summary>
		private AsciiMergeDataType _taskName;
		private HTMLMergeDataType _taskDescription;
		TaskPriority priority = TaskPriority.Medium;
       
        /// <summary>
        /// Resolved in Run and stored as the task's SessionID, which links the task to a workflow
        /// instance.
        /// </summary>
        VariableOrValueDataType _workflowTrackingId = new VariableOrValueDataType(typeof(string));
        /// <summary>
        /// Becomes the title of the default response link. It is only read when ResponseURL is
        /// filled in.
        /// </summary>
        VariableOrValueDataType _respondLinkName = new VariableOrValueDataType(typeof(string));


		/// <summary>
		/// Chooses between the fixed TaskPriority value and the Priority variable, both in the
		/// designer and in Run.
		/// </summary>
		private bool _taskpriorityByVariableValue = false;
		/// <summary>
		/// Defaults to the text "Medium". In Run it is parsed with Enum.Parse, so the resolved
		/// string must name a TaskPriority member or Run throws before any assignment is resolved.
		/// </summary>
		private VariableOrValueDataType _taskpriority = new VariableOrValueDataType(typeof(string), TaskPriority.Medium.ToString());
		/// <summary>
		/// One flag gates both LateDate and DueDate, in the designer through BoolConditionalHide
		/// and in Run when the dates are copied onto the task.
		/// </summary>
		private bool _setlatedate = false;
		private VariableOrValueDataType	_latedate = new VariableOrValueDataType(typeof(DateTime));
		private VariableOrValueDataType	_duedate = new VariableOrValueDataType(typeof(DateTime));

		
        /// <summary>
        /// When filled in, Run creates a single default TaskResponse pointing at this URL. When
        /// empty, the task is submitted with no responses.
        /// </summary>
        VariableOrValueDataType responseURL = new VariableOrValueDataType(typeof(string));

		/// <summary>
		/// Size of the response form in pixels. The same 400 is the fallback ReadFromStream uses
		/// when a stream has no formWidth or formHeight entry.
		/// </summary>
		private int _formWidth = 400;
		private int _formHeight = 400;
       
		/// <summary>
		/// Name of the process variable that receives the new task ID, not the ID itself.
		/// </summary>
		private string _Result = "ProcessActionTaskID";


		public AddProcessActionTaskByTrackingID()
		{ }

		[PropertyIndex(2)]
		[Category("Task Information")]
		public AsciiMergeDataType TaskName
		{
			get
			{
				// An empty or missing name is replaced on read. The concatenation produces " New
				// Process Action Task", with a leading space, so the designer never shows a blank
				// name.
				if (_taskName == null || _taskName.PreMergedData.Length == 0)
					_taskName = new AsciiMergeDataType(" New " + "Process Action" + " Task");
				return _taskName;
			}
			set { _taskName = value; }
		}

		[PropertyIndex(3)]
		[Category("Task Information")]
		public HTMLMergeDataType TaskDescription
		{
			get
			{
				// Lazily creates an empty HTML description so callers of the property never
				// receive null.
				if (_taskDescription == null)
				{
					_taskDescription = new HTMLMergeDataType(); 
				}
				return _taskDescription;
			}
			set { _taskDescription = value; }
		}
        [Category("Task Information")]
        [VariableTypeAttribute(typeof(System.String))]
        [PropertyIndex(3)]
        public VariableOrValueDataType WorkflowTrackingId
        {
            get { return _workflowTrackingId; }
            set { _workflowTrackingId = value; }
        }

        [Category("Task Response")]
        [PropertyIndex(2)]
        [VariableTypeAttribute(typeof(System.String))]
        public VariableOrValueDataType RespondLinkName
        {
            get { return _respondLinkName; }
            set { _respondLinkName = value; }
        }


		/// <summary>
		/// When true, BoolConditionalHide shows Priority and hides TaskPriority. When false, the
		/// reverse applies.
		/// </summary>
		[Category("Task Information")]
		[PropertyIndex(3)]
		public bool TaskPriorityByVariableValue
		{
			get { return _taskpriorityByVariableValue; }
			set { _taskpriorityByVariableValue = value; }
		}

		[PropertyIndex(4)]
		[Category("Task Information")]
		[BoolConditionalHide("TaskPriorityByVariableValue", BoolConditionalHideType.ShowWhenFalse)]
		public TaskPriority TaskPriority
		{
			get { return priority; }
			set { priority = value; }
		}

		[PropertyIndex(4)]
		[VariableType(typeof(String))]
		[BoolConditionalHide("TaskPriorityByVariableValue", BoolConditionalHideType.ShowWhenTrue)]
		[Category("Task Information")]
		public VariableOrValueDataType Priority
		{
			get { return _taskpriority; }
			set { _taskpriority = value; }
		}

		[PropertyIndex(6)]
		[Category("Task Information")]
		public bool SetLateDateAndDueDate
		{
			get { return _setlatedate; }
			set { _setlatedate = value; }
		}

		[PropertyIndex(7)]
		[VariableType(typeof(DateTime))]
		[BoolConditionalHide("SetLateDateAndDueDate", BoolConditionalHideType.ShowWhenTrue)]
		[Category("Task Information")]
		public VariableOrValueDataType LateDate
		{
			get
			{
				// Reading the property mutates the field. An unset late date becomes a calculated
				// date 14 days ahead, using a BusinessTimeSpan of TimeSpan(14, 0, 0, 0).
				if (!_latedate.IsFilledIn())
				{
					_latedate.CalculateDate = true;
					_latedate.DateCalculationTimeSpan = new BusinessTimeSpan(new TimeSpan(14, 0, 0, 0));
				}
				return _latedate;
			}
			set { _latedate = value; }
		}

		[PropertyIndex(8)]
		[VariableType(typeof(DateTime))]
		[BoolConditionalHide("SetLateDateAndDueDate", BoolConditionalHideType.ShowWhenTrue)]
		[Category("Task Information")]
		public VariableOrValueDataType DueDate
		{
			get
			{
				// Same lazy default as LateDate, but the offset is 7 days. A due date left
				// untouched in the designer therefore falls one week before the default late date.
				if (!_duedate.IsFilledIn())
				{
					_duedate.CalculateDate = true;
					_duedate.DateCalculationTimeSpan = new BusinessTimeSpan(new TimeSpan(7, 0, 0, 0));
				}
				return _duedate;
			}
			set { _duedate = value; }
		}

		[PropertyIndex(5)]
		[Editor(typeof(PersonAssignmentEditor), typeof(UITypeEditor))]
		[Category("Task Assignments")]
		public AssignmentStructure PersonAssignments
		{
			get { return personAssignments; }
			set { personAssignments = value; }
		}

		[PropertyIndex(6)]
		[Editor(typeof(GroupAssignmentEditor), typeof(UITypeEditor))]
		[Category("Task Assignments")]
		public AssignmentStructure GroupAssignments
		{
			get { return groupAssignments; }
			set { groupAssignments = value; }
		}

		[PropertyIndex(7)]
		[Editor(typeof(OrgUnitAssignmentEditor), typeof(UITypeEditor))]
		[Category("Task Assignments")]
		public AssignmentStructure OrgUnitAssignments
		{
			get { return orgUnitAssignments; }
			set { orgUnitAssignments = value; }
		}

		[PropertyIndex(8)]
		[Editor(typeof(PermissionAssignmentEditor), typeof(UITypeEditor))]
		[Category("Task Assignments")]
		public AssignmentStructure PermissionAssignments
		{
			get { return permissionAssignments; }
			set { permissionAssignments = value; }
		}

		[PropertyIndex(1)]
		[VariableType(typeof(String))]
		[Category("Task Response")]
		public VariableOrValueDataType ResponseURL
		{
			get { return responseURL; }
			set { responseURL = value; }
		}

		[PropertyIndex(3)]
		[Category("Task Response")]
		public int FormWidth
		{
			get { return _formWidth; }
			set { _formWidth = value; }
		}

		[PropertyIndex(4)]
		[Category("Task Response")]
		public int FormHeight
		{
			get { return _formHeight; }
			set { _formHeight = value; }
		}
        /// <summary>
        /// The VariableType attribute and VariableTypeEditor let the designer pick a string
        /// variable name, and StringNotEmptyRule rejects an empty name.
        /// </summary>
        [VariableType(typeof(String), false, true)]
        [Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        [Category("Output")]
        [StringNotEmptyRule]
        public string Result
        {
            get { return _Result; }
            set { _Result = value; }
        }



		/// <summary>
		/// Output variable definitions come first: the Result variable as a string, if a name is
		/// set, followed by whatever the base class reports. For example, Result
		/// "ProcessActionTaskID" plus one base definition yields a two-element array. An empty
		/// Result adds nothing of its own.
		/// </summary>
		public override DataDefinition[] GetAddedData()
		{

			List<DataDefinition> temp = new List<DataDefinition>();
			if ((Result != null) && (Result != ""))
				temp.Add(new DataDefinition(Result, typeof(string), false));


			DataDefinition [] data = base.GetAddedData();
			if (data != null)
			{
				temp.AddRange(data);
			}

			return temp.ToArray();

		}


		/// <summary>
		/// Keys must match WriteToStream exactly. Several differ from the field names: "taskName"
		/// for _taskName, "formHeight" for _formHeight, and so on. Renaming either side breaks
		/// loading of saved components.
		/// </summary>
		public override void  ReadFromStream(ObjectReadStream stream)
		{
			base.ReadFromStream(stream);

            _workflowTrackingId = (VariableOrValueDataType)stream.GetValue("WorkflowTrackingId", typeof(VariableOrValueDataType));
            _respondLinkName = (VariableOrValueDataType)stream.GetValue("RespondLinkName", typeof(VariableOrValueDataType));
            groupAssignments = (AssignmentStructure)stream.GetValue("groupAssignments", typeof(AssignmentStructure));
            personAssignments = (AssignmentStructure)stream.GetValue("personAssignments", typeof(AssignmentStructure));
            orgUnitAssignments = (AssignmentStructure)stream.GetValue("orgUnitAssignments", typeof(AssignmentStructure));
            permissionAssignments = (AssignmentStructure)stream.GetValue("permissionAssignments", typeof(AssignmentStructure));
            _taskName = (AsciiMergeDataType)stream.GetValue("taskName", typeof(AsciiMergeDataType));


			// The description is first read as HTML. If that read throws, the value stored under
			// the same key is read as an AsciiMergeDataType instead and copied into a new
			// HTMLMergeDataType, so the field ends up HTML either way.
			try
			{
				_taskDescription = stream.GetValue<HTMLMergeDataType>("taskDescription");
			}
			catch
			{
			    AsciiMergeDataType oldTaskDescription = stream.GetValue<AsciiMergeDataType>("taskDescription");

                _taskDescription = new HTMLMergeDataType();
				_taskDescription.CopyFrom(oldTaskDescription);
                 
			}
			
			// Priority is matched by its name. Any unrecognized text falls back to Medium. If the
			// key is absent, the field keeps its current value, which is Medium on a new instance.
			if (stream.ContainsValue("priority"))
			{

				switch (stream.GetString("priority"))
				{
					case "VeryLow":
						priority = TaskPriority.VeryLow;
						break;
					case "Low":
						priority = TaskPriority.Low;
						break;
					case "Medium":
						priority = TaskPriority.Medium;
						break;
					case "VeryHigh":
						priority = TaskPriority.VeryHigh;
						break;
					case "Emergency":
						priority = TaskPriority.Emergency;
						break;
					case "High":
						priority = TaskPriority.High;
						break;
					default:
						priority = TaskPriority.Medium;
						break;
				}

			}


			// These dates are assigned straight from the stream. The 14-day and 7-day defaults
			// only reappear if the loaded value reports not filled in and the property getter is
			// read.
			_latedate = (VariableOrValueDataType)stream.GetValue("_latedate", typeof(VariableOrValueDataType));
			_duedate = (VariableOrValueDataType)stream.GetValue("_duedate", typeof(VariableOrValueDataType));
			_setlatedate = stream.GetBoolean("_setlatedate");
			_taskpriority = (VariableOrValueDataType)stream.GetValue("_taskpriority", typeof(VariableOrValueDataType));
			responseURL =  (VariableOrValueDataType)stream.GetValue("responseURL", typeof(VariableOrValueDataType));
			_taskpriorityByVariableValue = stream.GetBoolean("_taskpriorityByVariableValue");
			_Result = (string)stream.GetValue("_Result", typeof(string));


			// The generic GetValue overload with a default yields 400 when the key is missing,
			// instead of failing.
			_formHeight = stream.GetValue<int>("formHeight", 400);
			_formWidth = stream.GetValue<int>("formWidth", 400);

		}

		/// <summary>
		/// Write order differs from read order. Only the key names have to line up with
		/// ReadFromStream.
		/// </summary>
		public override void  WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);

            stream.AddValue("WorkflowTrackingId", _workflowTrackingId);
            stream.AddValue("RespondLinkName", _respondLinkName);
			stream.AddValue("_Result",_Result);
			stream.AddValue("groupAssignments", groupAssignments);
			stream.AddValue("personAssignments", personAssignments);
			stream.AddValue("orgUnitAssignments", orgUnitAssignments);
			stream.AddValue("permissionAssignments", permissionAssignments);
			stream.AddValue("taskName", _taskName);
			stream.AddValue("taskDescription", _taskDescription);
			// The enum is written under "priority" and read back by name through the switch in
			// ReadFromStream.
			stream.AddValue("priority", priority);
			stream.AddValue("_duedate", _duedate);
			stream.AddValue("_latedate", _latedate);
			stream.AddValue("_setlatedate", _setlatedate);
			stream.AddValue("_taskpriority", _taskpriority);
			stream.AddValue("_taskpriorityByVariableValue", _taskpriorityByVariableValue);
			stream.AddValue("responseURL", responseURL);
			stream.AddValue("formHeight", _formHeight);
			stream.AddValue("formWidth", _formWidth);

		}

		/// <summary>
		/// Adds no checks of its own beyond the base component's reasons. The non-empty Result rule
		/// comes from the StringNotEmptyRule attribute.
		/// </summary>
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList invalidReasons = new InvalidReasonsList();
			invalidReasons.AddRange(base.RunValidation());

			return invalidReasons.GetInvalidReasons();
		}
		/// <summary>
		/// Returns a new ProcessManagerTaskSource on each call. No state is kept.
		/// </summary>
		public ITaskSource GetTaskSource()
		{
			return new ProcessManagerTaskSource();
		}

        /// <summary>
        /// Run builds the task, then resolves assignments in a fixed order: persons, groups,
        /// permissions, organizational units. It finally submits the task in one proxy call. Only
        /// after that call succeeds is the task ID written to the Result variable.
        /// </summary>
        public override void Run(IData data)
        {
            Task pmTask = new Task();
            // Uses local machine time, not UTC.
            pmTask.AssignedDate = DateTime.Now;

            // Together with CanBeCompleted = false below, this creates a task that is hidden from
            // task lists and cannot be completed directly.
            pmTask.DoNotShowInTaskList = true;

            pmTask.Name = _taskName.GetMergedData(data);
            // Merged names longer than 100 characters are cut. For example, a 130-character merged
            // name keeps its first 100 characters.
            if (pmTask.Name != null && pmTask.Name.Length > 100)
            {
                pmTask.Name = pmTask.Name.Substring(0, 100);
            }

            pmTask.Description = _taskDescription.GetMergedData(data);
            // A single sequential GUID string is generated here. It is reused as the response's
            // TaskID and becomes the value written to the Result variable.
            pmTask.TaskID = GuidUtil.SequentialGuid().ToString();
            // A date is copied only when the flag is set and the value is filled in. Otherwise the
            // task's DueDate or LateDate is left unset.
            if (_setlatedate && _duedate.IsFilledIn()) pmTask.DueDate = (DateTime)_duedate.GetValue(data);
            if (_setlatedate && _latedate.IsFilledIn()) pmTask.LateDate = (DateTime)_latedate.GetValue(data);


            // CreatedBy and Originator both take the current project's setup name, not the user
            // running the workflow.
            pmTask.CreatedBy = CurrentProjectHolder.GetInstance().Project.ProjectSetupData.Name;

            pmTask.FormHeight = _formHeight;
            pmTask.FormWidth = _formWidth;
            pmTask.RespondDisplayFormat = RespondDisplayFormat.Normal.ToString();
            pmTask.TaskTypeId = "Form";
            pmTask.Originator = CurrentProjectHolder.GetInstance().Project.ProjectSetupData.Name;
            pmTask.CanBeCompleted = false;

            // In variable mode the text is parsed case-sensitively. For example, "High" parses,
            // but "high" or an empty string makes Enum.Parse throw.
            if (_taskpriorityByVariableValue)
                pmTask.Priority = (TaskPriority)Enum.Parse(typeof(TaskPriority), (string)_taskpriority.GetValue(data));
            else
                pmTask.Priority = priority;


            pmTask.SessionID = (string)WorkflowTrackingId.GetValue(data);


            // ArrayList is used so it can be converted with ToArray(typeof(TaskResponse)) for the
            // AddTask call.
            ArrayList responses = new ArrayList();

            // Default response
            TaskResponse defaultResponse = new TaskResponse();
            defaultResponse.TaskResponseID = GuidUtil.SequentialGuid().ToString();
            // The response link is added only when a URL is configured. The link name is resolved
            // only in that case, so it may be left unset without a URL.
            if (responseURL.IsFilledIn())
            {
                defaultResponse.URL = (string)responseURL.GetValue(data);
                defaultResponse.Title = (string)_respondLinkName.GetValue(data);
                defaultResponse.TaskID = pmTask.TaskID;
                responses.Add(defaultResponse);
            }


            List<TaskAssignment> assignmnets = new List<TaskAssignment>();


            // The proxy's Url is overwritten with the base Ensemble URL plus
            // "/Userman/Userman.asmx". Every lookup below goes to that service.
            Userman um = EnsembleHelper.GetUserManProxy(data);


            um.Url = base.GetEnsembleBaseURL(data) + "/Userman/Userman.asmx";

            // The component's inherited Timeout, when set, is applied to the user-management proxy
            // as an int.
            if (Timeout.IsFilledIn())
            {
                um.Timeout = (int)Timeout.GetValue(data);
            }

            // This session ID authenticates every user-management call and the final AddTask. It
            // is different from the tracking ID stored on the task.
            string sessionID = base.GetSessionID(data);
            // Holds the user IDs already given a user-type assignment during this run.
            // Relationship expansions and direct person assignments check and add to it. Direct
            // group, permission and unit assignments neither check it nor add to it. For example,
            // if person U1 is assigned directly and a group relationship then expands to U1 and
            // U2, only U2 gets a second assignment.
            ArrayList usersAssigned = new ArrayList();

            string name;
            UserInfo user;
            TaskAssignment assignment;
            string relationship;
            UsersRelationship[] relUsers;
            UserInfo relUser;
            Group group;
            UserGroup[] userGroups;
            LogicBase.Core.Ensemble.UserMan.Permission permission;
            UserPermission[] userPermissions;
            OrganizationUnit orgUnit;
            UserOrganizationUnit[] unitUsers;


            //Person Assignments
            string[] names;
            // Persons are named by email address. If a relationship is configured for the name,
            // the users related to that person are assigned instead of the person.
            names = personAssignments.GetAssignments(data);
            for (int i = 0; i < names.Length; i++)
            {
                name = names[i];
                user = um.GetUserInfoByEmail(sessionID, name);
                assignment = new TaskAssignment();
                if (personAssignments.GetRelationship(name) != null)
                {
                    // Any exception inside this block is logged as an error and the loop moves on
                    // to the next name. This includes failures from the web service or from a
                    // missing relationship type, so one bad name does not stop the run.
                    try
                    {
                        relationship = um.GetRelationshipTypeByName(sessionID, personAssignments.GetRelationship(name)).RelationShipTypeId;
                        relUsers = um.GetUserRelatedUsers(sessionID, user.UserID, relationship);
                        // An empty or null result only logs a warning. That name then contributes
                        // no assignment.
                        if (relUsers != null && relUsers.Length > 0)
                        {
                            foreach (UsersRelationship relUsersItem in relUsers)
                            {
                                if (!usersAssigned.Contains(relUsersItem.RelatesToUserID))
                                {
                                    // Each related user gets a fresh assignment with its own ID.
                                    // The start and end dates configured for the person's name are
                                    // computed once per related user.
                                    assignment = new TaskAssignment();
                                    assignment.TaskAssignmentID = GuidUtil.SequentialGuid().ToString();
                                    if (personAssignments.GetStartDate(name) != null)
                                        assignment.AssignFromDate = personAssignments.GetStartDate(name).ComputeDateTime(data);
                                    if (personAssignments.GetEndDate(name) != null)
                                        assignment.AssignToDate = personAssignments.GetEndDate(name).ComputeDateTime(data);
                                    relUser = um.GetUserInfoByID(sessionID, relUsersItem.RelatesToUserID);
                                    assignment.ReferenceID = relUsersItem.RelatesToUserID;
                                    assignment.ReferenceName = relUser.PrimaryEmail;
                                    assignment.ReferenceType = PermissionType.User;
                                    assignmnets.Add(assignment);
                                    usersAssigned.Add(relUsersItem.RelatesToUserID);
                                }
                            }
                        }
                        else
                        {
                            log.LogWarn(null, "Assignment Error, Relationship '" + personAssignments.GetRelationship(name) + "' Not found for the user [" + name + "]");
                        }
                    }
                    catch (Exception exc)
                    {
                        log.LogError(null, exc.Message);
                    }
                }
                else
                {
                    // Direct assignment: a person whose email finds no user is silently skipped,
                    // and so is one already assigned.
                    if (user != null)
                    {
                        if (!usersAssigned.Contains(user.UserID))
                        {
                            if (personAssignments.GetStartDate(name) != null)
                                assignment.AssignFromDate = personAssignments.GetStartDate(name).ComputeDateTime(data);
                            if (personAssignments.GetEndDate(name) != null)
                                assignment.AssignToDate = personAssignments.GetEndDate(name).ComputeDateTime(data);
                            assignment.ReferenceType = PermissionType.User;
                            assignment.ReferenceID = user.UserID;
                            assignment.ReferenceName = user.PrimaryEmail;
                            assignmnets.Add(assignment);
                            usersAssigned.Add(user.UserID);
                        }
                    }
                }

            }

            //Group assignments
            names = groupAssignments.GetAssignments(data);
            for (int i = 0; i < names.Length; i++)
            {
                name = names[i];
                // Groups are looked up by name. With a relationship, the group is expanded into
                // individual user assignments. Without one, a single Group-type assignment is
                // added.
                group = um.GetGroupByName(sessionID, name);
                assignment = new TaskAssignment();
                if (groupAssignments.GetRelationship(name) != null)
                {
                    try
                    {
                        relationship = um.GetRelationshipTypeByName(sessionID, groupAssignments.GetRelationship(name)).RelationShipTypeId;
                        // The expansion queries by the returned GroupName, not the configured
                        // name. The relationship type ID narrows which members are returned.
                        userGroups = um.GetUserGroupsByGroupName(sessionID, group.GroupName, relationship);
                        if (userGroups != null && userGroups.Length > 0)
                        {
                            foreach (UserGroup userGroupItem in userGroups)
                            {
                                if (!usersAssigned.Contains(userGroupItem.UserID))
                                {
                                    assignment = new TaskAssignment();
                                    if (groupAssignments.GetStartDate(name) != null)
                                        assignment.AssignFromDate = groupAssignments.GetStartDate(name).ComputeDateTime(data);
                                    if (groupAssignments.GetEndDate(name) != null)
                                        assignment.AssignToDate = groupAssignments.GetEndDate(name).ComputeDateTime(data);
                                    assignment.TaskAssignmentID = GuidUtil.SequentialGuid().ToString();
                                    relUser = um.GetUserInfoByID(sessionID, userGroupItem.UserID);
                                    assignment.ReferenceID = userGroupItem.UserID;
                                    assignment.ReferenceName = relUser.PrimaryEmail;
                                    assignment.ReferenceType = PermissionType.User;
                                    assignmnets.Add(assignment);
                                    usersAssigned.Add(userGroupItem.UserID);
                                }
                            }
                        }
                        else
                        {
                            log.LogWarn(null, "Assignment Error, Relationship '" + groupAssignments.GetRelationship(name) + "' Not found for the Group [" + name + "]");
                        }
                    }
                    catch (Exception exc)
                    {
                        log.LogError(null, exc.Message);
                    }

                }
                else
                {
                    // A whole-group assignment of type Group. Its members are not recorded in
                    // usersAssigned, so they may also appear as individual user assignments.
                    if (group != null)
                    {
                        if (groupAssignments.GetStartDate(name) != null)
                        { assignment.AssignFromDate = groupAssignments.GetStartDate(name).ComputeDateTime(data); }
                        if (groupAssignments.GetEndDate(name) != null)
                        {
                            assignment.AssignToDate = groupAssignments.GetEndDate(name).ComputeDateTime(data);
                        }
                        assignment.ReferenceType = PermissionType.Group;
                        assignment.ReferenceID = group.GroupID;
                        assignment.ReferenceName = group.GroupName;
                        assignmnets.Add(assignment);
                    }
                }
            }

            //Permission assignments
            names = permissionAssignments.GetAssignments(data);
            for (int i = 0; i < names.Length; i++)
            {
                name = names[i];
                assignment = new TaskAssignment();
                // Permissions are looked up by name. Relationship mode expands to the holders of
                // the permission with that relationship type, and each becomes a user assignment.
                permission = um.GetPermissionByName(sessionID, name);
                if (permissionAssignments.GetRelationship(name) != null)
                {
                    try
                    {
                        relationship = um.GetRelationshipTypeByName(sessionID, permissionAssignments.GetRelationship(name)).RelationShipTypeId;
                        userPermissions = um.GetUserPermissionByPermissionIDAndRelationshipTypeID(sessionID, permission.PermissionID, relationship);
                        if (userPermissions != null && userPermissions.Length > 0)
                        {
                            foreach (UserPermission userPermissionItem in userPermissions)
                            {
                                if (!usersAssigned.Contains(userPermissionItem.UserID))
                                {
                                    assignment = new TaskAssignment();
                                    if (permissionAssignments.GetStartDate(name) != null)
                                        assignment.AssignFromDate = permissionAssignments.GetStartDate(name).ComputeDateTime(data);
                                    if (permissionAssignments.GetEndDate(name) != null)
                                        assignment.AssignToDate = permissionAssignments.GetEndDate(name).ComputeDateTime(data);
                                    assignment.TaskAssignmentID = GuidUtil.SequentialGuid().ToString();
                                    relUser = um.GetUserInfoByID(sessionID, userPermissionItem.UserID);
                                    assignment.ReferenceID = userPermissionItem.UserID;
                                    assignment.ReferenceName = relUser.PrimaryEmail;
                                    assignment.ReferenceType = PermissionType.User;
                                    assignmnets.Add(assignment);
                                    usersAssigned.Add(userPermissionItem.UserID);
                                }
                            }
                        }
                        else
                        {
                            log.LogWarn(null, "Assignment Error, Relationship '" + permissionAssignments.GetRelationship(name) + "' Not found for the Permission [" + name + "]");
                        }
                    }
                    catch (Exception exc)
                    {
                        log.LogError(null, exc.Message);
                    }

                }
                else
                {
                    // Without a relationship, a single Permission-type assignment referencing the
                    // permission's ID and name is added.
                    if (permission != null)
                    {
                        assignment.ReferenceType = PermissionType.Permission;
                        assignment.ReferenceID = permission.PermissionID;
                        assignment.ReferenceName = permission.Name;
                        if (permissionAssignments.GetStartDate(name) != null)
                            assignment.AssignFromDate = permissionAssignments.GetStartDate(name).ComputeDateTime(data);
                        if (permissionAssignments.GetEndDate(name) != null)
                            assignment.AssignToDate = permissionAssignments.GetEndDate(name).ComputeDateTime(data);
                        assignmnets.Add(assignment);
                    }
                }
            }

            //Organizational Unit assignments
            names = orgUnitAssignments.GetAssignments(data);
            for (int i = 0; i < names.Length; i++)
            {
                name = names[i];
                assignment = new TaskAssignment();
                // Organizational units are looked up by their path string, and the path is also
                // used as the ReferenceName of a direct unit assignment.
                orgUnit = um.GetOrganizationUnitByPath(sessionID, name);
                if (orgUnitAssignments.GetRelationship(name) != null)
                {
                    try
                    {
                        relationship = um.GetRelationshipTypeByName(sessionID, orgUnitAssignments.GetRelationship(name)).RelationShipTypeId;
                        // Relationship mode lists the unit's users for that relationship type and
                        // turns each not yet assigned into a user assignment.
                        unitUsers = um.GetUserOrganizationUnitsByOrganizationUnitIDAndRelationshipTypeID(sessionID, orgUnit.OrganizationUnitID, relationship);
                        if (unitUsers != null && unitUsers.Length > 0)
                        {
                            foreach (UserOrganizationUnit unitUsrItem in unitUsers)
                            {
                                if (!usersAssigned.Contains(unitUsrItem.UserID))
                                {
                                    assignment = new TaskAssignment();
                                    if (orgUnitAssignments.GetStartDate(name) != null)
                                        assignment.AssignFromDate = orgUnitAssignments.GetStartDate(name).ComputeDateTime(data);
                                    if (orgUnitAssignments.GetEndDate(name) != null)
                                        assignment.AssignToDate = orgUnitAssignments.GetEndDate(name).ComputeDateTime(data);
                                    assignment.TaskAssignmentID = GuidUtil.SequentialGuid().ToString();
                                    relUser = um.GetUserInfoByID(sessionID, unitUsrItem.UserID);
                                    assignment.ReferenceID = unitUsrItem.UserID;
                                    assignment.ReferenceName = relUser.PrimaryEmail;
                                    assignment.ReferenceType = PermissionType.User;
                                    assignmnets.Add(assignment);
                                    usersAssigned.Add(unitUsrItem.UserID);
                                }
                            }
                        }
                        else
                        {
                            log.LogWarn(null, "Assignment Error, Relationship '" + orgUnitAssignments.GetRelationship(name) + "' Not found for the Organization [" + name + "]");
                        }
                    }
                    catch (Exception exc)
                    {
                        log.LogError(null, exc.Message);
                    }


                }
                else
                {
                    // Direct unit assignment of type OrganizationalUnit. It is skipped when no
                    // unit matches the path.
                    if (orgUnit != null)
                    {
                        if (orgUnitAssignments.GetStartDate(name) != null)
                            assignment.AssignFromDate = orgUnitAssignments.GetStartDate(name).ComputeDateTime(data);
                        if (orgUnitAssignments.GetEndDate(name) != null)
                            assignment.AssignToDate = orgUnitAssignments.GetEndDate(name).ComputeDateTime(data);
                        assignment.ReferenceType = PermissionType.OrganizationalUnit;
                        assignment.ReferenceID = orgUnit.OrganizationUnitID;
                        assignment.ReferenceName = orgUnit.Path;
                        assignmnets.Add(assignment);
                    }
                }
            }


            try
            {
                // Submits the task, its responses, all collected assignments and an empty
                // attribute array in one call. BadAssignmentOption.DoNotAdd is passed to the
                // service for handling assignments it rejects.
                GetProxy(data).AddTask(sessionID, pmTask,
                                       (TaskResponse[])responses.ToArray(typeof(TaskResponse)),
                                       assignmnets.ToArray(),
                                       new TaskAttributeValue[0], BadAssignmentOption.DoNotAdd);

                // The output variable is written only after AddTask returns. On failure, Result is
                // left unchanged.
                data[Result] = pmTask.TaskID;
                if (IsDebugEnabled)
                {
                    LogDebug(data, "done!");
                }

            }
            catch (Exception exc)
            {
                // The full exception is logged as a warning and then rethrown, so the workflow
                // still sees the failure.
                log.LogWarn(this, string.Format("Cannot create Workflow Task via Proxy: {0}", exc));
                throw;
            }
        }
    }
}
