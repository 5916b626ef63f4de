-- ServiceDesk tables of a relational-mapper exchange's SQLite store; every statement runs when a store is new.
-- Keys are text; flags compared with "True"/"False" are text; DATETIME columns hold "yyyy-MM-dd HH:mm:ss".
CREATE TABLE ServiceDeskIncidentManagement (
    ServiceDeskIncidentManagement_id TEXT PRIMARY KEY,
    tracking_id TEXT,
    process_id TEXT,
    incident_name TEXT,
    incident_description TEXT,
    incident_grouping TEXT,
    priority TEXT,
    source TEXT,
    submitter_email TEXT,
    date_created DATETIME,
    follow_the_sun TEXT,
    close_code TEXT,
    task_id TEXT,
    change_ticket_tracking_id TEXT,
    problem_ticket_tracking_id TEXT
);

CREATE TABLE IncidentContact (
    IncidentContact_id TEXT PRIMARY KEY,
    emailaddress TEXT,
    contact_type TEXT
);

CREATE TABLE incident_contact_join (
    incident_contact_join_id TEXT PRIMARY KEY,
    incident_id TEXT,
    contact_id TEXT
);

-- An incident's submitter e-mail is its "Submitter" contact, joined by the incident's tracking id.
CREATE TRIGGER incident_submitter_insert AFTER INSERT ON ServiceDeskIncidentManagement
BEGIN
    INSERT INTO IncidentContact SELECT 'submitter:' || NEW.ServiceDeskIncidentManagement_id, NEW.submitter_email, 'Submitter'
        WHERE NEW.submitter_email <> '';
    INSERT INTO incident_contact_join SELECT 'submitter:' || NEW.ServiceDeskIncidentManagement_id, NEW.tracking_id,
        'submitter:' || NEW.ServiceDeskIncidentManagement_id WHERE NEW.submitter_email <> '';
END;

CREATE TRIGGER incident_submitter_update AFTER UPDATE OF submitter_email, tracking_id ON ServiceDeskIncidentManagement
WHEN OLD.submitter_email IS NOT NEW.submitter_email OR OLD.tracking_id IS NOT NEW.tracking_id
BEGIN
    DELETE FROM IncidentContact WHERE IncidentContact_id = 'submitter:' || OLD.ServiceDeskIncidentManagement_id;
    DELETE FROM incident_contact_join WHERE incident_contact_join_id = 'submitter:' || OLD.ServiceDeskIncidentManagement_id;
    INSERT INTO IncidentContact SELECT 'submitter:' || NEW.ServiceDeskIncidentManagement_id, NEW.submitter_email, 'Submitter'
        WHERE NEW.submitter_email <> '';
    INSERT INTO incident_contact_join SELECT 'submitter:' || NEW.ServiceDeskIncidentManagement_id, NEW.tracking_id,
        'submitter:' || NEW.ServiceDeskIncidentManagement_id WHERE NEW.submitter_email <> '';
END;

CREATE TRIGGER incident_submitter_delete AFTER DELETE ON ServiceDeskIncidentManagement
BEGIN
    DELETE FROM IncidentContact WHERE IncidentContact_id = 'submitter:' || OLD.ServiceDeskIncidentManagement_id;
    DELETE FROM incident_contact_join WHERE incident_contact_join_id = 'submitter:' || OLD.ServiceDeskIncidentManagement_id;
END;

CREATE TABLE ServiceDeskChangeManagement (
    ServiceDeskChangeManagement_id TEXT PRIMARY KEY,
    change_request_id TEXT,
    ticket_id TEXT,
    tracking_id TEXT,
    process_id TEXT,
    change_title TEXT,
    change_description TEXT,
    change_done TEXT,
    is_available_as_template TEXT,
    scheduled_date DATETIME,
    implementation_end_date DATETIME,
    task_idof_implementation_action TEXT
);

CREATE TABLE ServiceDeskRecurringChange (
    ServiceDeskRecurringChange_id TEXT PRIMARY KEY,
    name TEXT,
    change_tracking_id TEXT,
    recurrence TEXT
);

CREATE TABLE ServiceDeskProblemManagement (
    ServiceDeskProblemManagement_id TEXT PRIMARY KEY,
    tracking_id TEXT,
    process_id TEXT,
    title TEXT,
    description TEXT,
    date_created DATETIME,
    resolved TEXT,
    change_ticket_tracking_id TEXT,
    task_id TEXT
);

CREATE TABLE ServiceDeskIncidentTemplate (
    ServiceDeskIncidentTemplate_id TEXT PRIMARY KEY,
    template_name TEXT,
    incident_name TEXT,
    incident_description TEXT,
    priority TEXT
);

CREATE TABLE ServiceDeskRoutingRules (
    ServiceDeskRoutingRulesId TEXT PRIMARY KEY,
    CategoryName TEXT,
    QueueName TEXT
);

CREATE TABLE ServiceDeskCategoryMapping (
    ServiceDeskCategoryMapping_id TEXT PRIMARY KEY,
    CategoryName TEXT,
    ServiceDeskCategory TEXT
);

CREATE TABLE ServiceDeskBlackList (
    ServiceDeskBlackList_id TEXT PRIMARY KEY,
    Domain TEXT
);

CREATE TABLE ServiceDeskRemediationRequest (
    ServiceDeskRemediationRequest_id TEXT PRIMARY KEY,
    ExternalReferenceId TEXT,
    IncidentTrackingId TEXT,
    Description TEXT
);
