/*
 * Copies one calendar event row, and then its repeat rows, from a source SQLite database into a
 * target one through two commands the caller supplies: sourceCmd reads and targetCmd writes.
 * InsertCalendarItemRecord uses the version string to pick a matching SELECT and INSERT column
 * list. It copies the row with its calendar_id translated through the caller's map, then finds the
 * new row again by its UUID and returns that row number. InsertRecurrenceRecord takes such a
 * number as newItemID and copies every Recurrence row owned by the source item, pointing each copy
 * at the new row. Both methods overwrite CommandText and add parameters on the commands they are
 * given, so those commands carry state from one call into the next.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;

namespace BackupLibrary
{
    public partial class DBMergeTool
    {
        /// <summary>
        /// Copies every Recurrence row whose owner_id equals the source item's row number,
        /// re-keying each copy to newItemID. If the source item has no such rows, nothing is
        /// written. ROWID is read but never inserted, so the target database gives each copy its
        /// own row number. newItemID is expected to be the target row number of the same event, and
        /// nothing here checks that such a row exists.
        /// </summary>
        private static void InsertRecurrenceRecord(int item, int newItemID, SQLiteCommand sourceCmd, SQLiteCommand targetCmd)
        {
            // The column order fixes the ordinals used below: counting ROWID as 0, cached_end_date
            // is at position 5 and end_date at position 7. Adding a column before them would shift
            // both numbers.
            sourceCmd.CommandText = @"SELECT ROWID, frequency, interval, week_start, count, cached_end_date, cached_end_date_tz, end_date, specifier, by_month_months, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID FROM Recurrence where owner_id=@owner_id;";
            // owner_id is matched against the source item's row number, so only the repeat rules
            // of that one event are read.
            sourceCmd.Parameters.AddWithValue("@owner_id", item);
            // The reader is disposed when the block ends, even if an insert inside it throws.
            using (SQLiteDataReader rec = sourceCmd.ExecuteReader())  //Read Event Recurrence Information
            {
                // Each source rule becomes one target row, so an event with two rules yields two
                // inserts and an event with none yields none.
                while (rec.Read())
                {
                    // Every column except ROWID is listed, so the target assigns its own row
                    // numbers. The same text is set again on each pass of the loop.
                    targetCmd.CommandText = @"insert into Recurrence ( frequency, interval, week_start, count, cached_end_date, cached_end_date_tz, end_date, specifier, by_month_months, owner_id, external_id, external_mod_tag, external_id_tag, external_rep, UUID)
                                        values( @frequency, @interval, @week_start, @count, @cached_end_date, @cached_end_date_tz, @end_date, @specifier, @by_month_months, 
                                        @owner_id, @external_id, @external_mod_tag, @external_id_tag, @external_rep, @UUID)";


                    // Plain columns go through the reader's name indexer, so an empty cell arrives
                    // as DBNull and is bound as SQL NULL.
                    targetCmd.Parameters.AddWithValue("@frequency", rec["frequency"]);
                    targetCmd.Parameters.AddWithValue("@interval", rec["interval"]);
                    targetCmd.Parameters.AddWithValue("@week_start", rec["week_start"]);
                    targetCmd.Parameters.AddWithValue("@count", rec["count"]);
                    // For the two date columns, a null cell is passed on as DBNull, and any other
                    // value is read with GetDouble, so the parameter holds a double. For example,
                    // a stored 3600 is bound as 3600.0.
                    targetCmd.Parameters.AddWithValue("@cached_end_date", (DBNull.Value == rec.GetValue(5)) ? rec.GetValue(5) : rec.GetDouble(5));
                    targetCmd.Parameters.AddWithValue("@cached_end_date_tz", rec["cached_end_date_tz"]);
                    // Same null-or-double handling as cached_end_date, read at ordinal 7.
                    targetCmd.Parameters.AddWithValue("@end_date", (DBNull.Value == rec.GetValue(7)) ? rec.GetValue(7) : rec.GetDouble(7));
                    targetCmd.Parameters.AddWithValue("@specifier", rec["specifier"]);
                    targetCmd.Parameters.AddWithValue("@by_month_months", rec["by_month_months"]);
                    // owner_id is not copied from the source, so the rule points at the newly
                    // inserted item rather than at the source item's row number.
                    targetCmd.Parameters.AddWithValue("@owner_id", newItemID);
                    targetCmd.Parameters.AddWithValue("@external_id", rec["external_id"]);
                    targetCmd.Parameters.AddWithValue("@external_mod_tag", rec["external_mod_tag"]);
                    targetCmd.Parameters.AddWithValue("@external_id_tag", rec["external_id_tag"]);
                    targetCmd.Parameters.AddWithValue("@external_rep", rec["external_rep"]);
                    // The UUID is copied unchanged, so the source rule and its copy share the same
                    // value.
                    targetCmd.Parameters.AddWithValue("@UUID", rec["UUID"]);


                    // One insert runs per source rule, while the reader on sourceCmd is still
                    // open.
                    targetCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Copies the CalendarItem row whose ROWID equals item and returns its row number in the
        /// target, or -1 when the source has no such row. minIOSVersion picks both the columns read
        /// and the columns written, so source and target are taken to share one layout. The source
        /// calendar_id must be a key in sourceTargetCalendarIDs, or the lookup throws
        /// KeyNotFoundException and nothing is inserted.
        /// </summary>
        private static int InsertCalendarItemRecord(int item, Dictionary<int, int> sourceTargetCalendarIDs, SQLiteCommand sourceCmd, SQLiteCommand targetCmd, string minIOSVersion)
        {
            // Stays -1 unless a source row is found, which tells the caller that nothing was
            // copied.
            int returnVal = -1;


            // The layouts differ only by columns added at the end, so every shared column has the
            // same ordinal in all five queries; the GetValue and GetDouble positions below rely on
            // that. The "9" layout ends with start_location_id and has no suggestion_id.
            string CALENDARITEMIDENTIFIER_SCHEMA_IOS9 = @"SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date, calendar_scale, travel_time, travel_advisory_behavior, start_location_id FROM CalendarItem where rowid=@rowid";
            // The "8" layout is the widest: the "9" columns plus suggestion_id at the end.
            string CALENDARITEMIDENTIFIER_SCHEMA_IOS8 = @"SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date, calendar_scale, travel_time, travel_advisory_behavior, start_location_id, suggestion_id FROM CalendarItem where rowid=@rowid";
            // Used for "7": the "6" columns plus participation_status_modified_date at ordinal 51.
            string CALENDARITEMIDENTIFIER_SCHEMA_LE = @"SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date FROM CalendarItem where rowid=@rowid";
            // Used for "6": the "5" columns plus display_order through phantom_master, at ordinals
            // 41 to 50.
            string CALENDARITEMIDENTIFIER_SCHEMA_6 = @"SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master FROM CalendarItem where rowid=@rowid;";
            // Used for "5": the shortest layout, ending at conference, ordinal 40.
            string CALENDARITEMIDENTIFIER_SCHEMAIOS5 = @"SELECT ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference FROM CalendarItem where rowid=@rowid;";


            // Each insert lists the same columns as its select, minus ROWID. Every parameter named
            // here must therefore be added below for the matching version string.
            string INSERTCALENDARITEMIDENTIFIER_SCHEMA_IOS9 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date, calendar_scale, travel_time, travel_advisory_behavior, start_location_id)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @conference, @display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master, 
                                        @participation_status_modified_date, @calendar_scale, @travel_time, @travel_advisory_behavior, @start_location_id)";
            // Only this insert names @suggestion_id, which is why that parameter is added for "8"
            // alone.
            string INSERTCALENDARITEMIDENTIFIER_SCHEMA_IOS8 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date, calendar_scale, travel_time, travel_advisory_behavior, start_location_id, suggestion_id)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @conference, @display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master, 
                                        @participation_status_modified_date, @calendar_scale, @travel_time, @travel_advisory_behavior, @start_location_id, @suggestion_id)";
            // Insert for "7", ending with participation_status_modified_date.
            string INSERTCALENDARITEMIDENTIFIER_SCHEMA_LE = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master, participation_status_modified_date)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @conference, @display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master, 
                                        @participation_status_modified_date)";
            // Insert for "6", ending with phantom_master; participation_status_modified_date is
            // left out.
            string INSERTCALENDARITEMIDENTIFIER_SCHEMA_6 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference, display_order, created_by_id, modified_by_id, shared_item_created_date, shared_item_created_tz, shared_item_modified_date, shared_item_modified_tz, invitation_changed_properties, default_alarm_removed, phantom_master)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @conference, @display_order, @created_by_id, @modified_by_id, @shared_item_created_date, @shared_item_created_tz, 
                                        @shared_item_modified_date, @shared_item_modified_tz, @invitation_changed_properties, @default_alarm_removed, @phantom_master)";
            // Insert for "5", ending with conference, so none of the later parameters are needed.
            string INSERTCALENDARITEMIDENTIFIER_SCHEMAIOS5 = @"insert into CalendarItem ( summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, orig_item_id, orig_date, organizer_id, self_attendee_id, status, invitation_status, availability, privacy_level, url, last_modified, sequence_num, birthday_id, modified_properties, external_tracking_status, external_id, external_mod_tag, unique_identifier, external_schedule_id, external_rep, response_comment, hidden, has_recurrences, has_attendees, UUID, entity_type, priority, due_date, due_tz, due_all_day, completion_date, creation_date, conference)
                                        values( @summary, @location_id, @description, @start_date, @start_tz, @end_date, @all_day, @calendar_id, @orig_item_id,
                                        @orig_date, @organizer_id, @self_attendee_id, @status, @invitation_status, @availability, @privacy_level, @url, @last_modified, @sequence_num, 
                                        @birthday_id, @modified_properties, @external_tracking_status, @external_id, @external_mod_tag, @unique_identifier, @external_schedule_id, @external_rep, 
                                        @response_comment, @hidden, @has_recurrences, @has_attendees, @UUID, @entity_type, @priority, @due_date, @due_tz, @due_all_day, @completion_date, 
                                        @creation_date, @conference)";

            // For CalendarItemIdentifier table
            if (minIOSVersion == "9")   // Select query solely for reading from iOS version 9 database
            {
                sourceCmd.CommandText = CALENDARITEMIDENTIFIER_SCHEMA_IOS9;    // Use the newer database schema for the select statement
            }
            // The comparisons are exact string matches, and the five values exclude one another,
            // so at most one of these assignments runs.
            if (minIOSVersion == "8")   // Select query solely for reading from iOS version 8 database
            {

                sourceCmd.CommandText = CALENDARITEMIDENTIFIER_SCHEMA_IOS8;    // Use the newer database schema for the select statement
            }
            if (minIOSVersion == "7")   // Select query solely for reading from iOS version 7 database
            {
                sourceCmd.CommandText = CALENDARITEMIDENTIFIER_SCHEMA_LE;    // Use the older database schema for the select statement
            }
            if (minIOSVersion == "6")   // Select query solely for reading from iOS version 6 database
            {
                sourceCmd.CommandText = CALENDARITEMIDENTIFIER_SCHEMA_6;    // Use the older database schema for the select statement
            }
            if (minIOSVersion == "5")   // Select query solely for reading from iOS version 5 database
            {
                sourceCmd.CommandText = CALENDARITEMIDENTIFIER_SCHEMAIOS5;    // Use the oldest database schema for the select statement
            }

            // ROWID is unique, so this query matches at most one row.
            sourceCmd.Parameters.AddWithValue("@rowid", item);


            // This reader stays open through the insert and the rowid lookup below, and is
            // disposed when the block ends.
            using (SQLiteDataReader ci = sourceCmd.ExecuteReader())  //Read Event Information
            {
                // Only the first row is read. If the ROWID is absent, this block is skipped,
                // targetCmd is left untouched and -1 is returned.
                if (ci.Read())
                {
                    // For CalendarItemIdentifier
                    if (minIOSVersion == "9")   // Insert query solely to write to iOS version 9 database
                    {
                        // The insert text mirrors the select chosen above for the same version
                        // string.
                        targetCmd.CommandText = INSERTCALENDARITEMIDENTIFIER_SCHEMA_IOS9;
                    }
                    if (minIOSVersion == "8")   // Insert query solely to write to iOS version 8 database
                    {
                        targetCmd.CommandText = INSERTCALENDARITEMIDENTIFIER_SCHEMA_IOS8;
                    }
                    if (minIOSVersion == "7")   // Insert query solely to write to iOS version 7 database
                    {
                        targetCmd.CommandText = INSERTCALENDARITEMIDENTIFIER_SCHEMA_LE;
                    }
                    if (minIOSVersion == "6")   // Insert query solely to write to iOS version 6 database
                    {
                        targetCmd.CommandText = INSERTCALENDARITEMIDENTIFIER_SCHEMA_6;
                    }
                    if (minIOSVersion == "5")   // Insert query solely to write to iOS version 5 database
                    {
                        targetCmd.CommandText = INSERTCALENDARITEMIDENTIFIER_SCHEMAIOS5;
                    }

                    // Plain columns are copied by name, so an empty cell arrives as DBNull and is
                    // bound as SQL NULL.
                    targetCmd.Parameters.AddWithValue("@summary", ci["summary"]);
                    targetCmd.Parameters.AddWithValue("@location_id", ci["location_id"]);
                    targetCmd.Parameters.AddWithValue("@description", ci["description"]);
                    // Date columns are read by ordinal, and start_date is 4. A null passes through
                    // as DBNull; otherwise GetDouble yields a double, so a stored 500 is bound as
                    // 500.0.
                    targetCmd.Parameters.AddWithValue("@start_date", (DBNull.Value == ci.GetValue(4)) ? ci.GetValue(4) : ci.GetDouble(4));
                    targetCmd.Parameters.AddWithValue("@start_tz", ci["start_tz"]);
                    // end_date is ordinal 6 in every layout.
                    targetCmd.Parameters.AddWithValue("@end_date", (DBNull.Value == ci.GetValue(6)) ? ci.GetValue(6) : ci.GetDouble(6));
                    targetCmd.Parameters.AddWithValue("@all_day", ci["all_day"]);

                    //Get target calendar ID 
                    int sourceCalendarID = Convert.ToInt32(ci["calendar_id"]);
                    // calendar_id is translated, not copied. With a map entry 3 → 7, an event in
                    // source calendar 3 lands in target calendar 7. A missing key throws
                    // KeyNotFoundException, and a null calendar_id makes Convert.ToInt32 throw
                    // InvalidCastException; both happen before any insert runs.
                    targetCmd.Parameters.AddWithValue("@calendar_id", sourceTargetCalendarIDs[sourceCalendarID]); //targetCalendarID

                    // orig_item_id is copied as it stands in the source, not passed through any
                    // map.
                    targetCmd.Parameters.AddWithValue("@orig_item_id", ci["orig_item_id"]);
                    // orig_date is read at ordinal 10 with the same null-or-double handling.
                    targetCmd.Parameters.AddWithValue("@orig_date", (DBNull.Value == ci.GetValue(10)) ? ci.GetValue(10) : ci.GetDouble(10));
                    targetCmd.Parameters.AddWithValue("@organizer_id", ci["organizer_id"]);
                    targetCmd.Parameters.AddWithValue("@self_attendee_id", ci["self_attendee_id"]);
                    targetCmd.Parameters.AddWithValue("@status", ci["status"]);
                    targetCmd.Parameters.AddWithValue("@invitation_status", ci["invitation_status"]);
                    targetCmd.Parameters.AddWithValue("@availability", ci["availability"]);
                    targetCmd.Parameters.AddWithValue("@privacy_level", ci["privacy_level"]);
                    targetCmd.Parameters.AddWithValue("@url", ci["url"]);
                    // last_modified is read at ordinal 18.
                    targetCmd.Parameters.AddWithValue("@last_modified", (DBNull.Value == ci.GetValue(18)) ? ci.GetValue(18) : ci.GetDouble(18));
                    targetCmd.Parameters.AddWithValue("@sequence_num", ci["sequence_num"]);
                    targetCmd.Parameters.AddWithValue("@birthday_id", ci["birthday_id"]);
                    targetCmd.Parameters.AddWithValue("@modified_properties", ci["modified_properties"]);
                    targetCmd.Parameters.AddWithValue("@external_tracking_status", ci["external_tracking_status"]);
                    targetCmd.Parameters.AddWithValue("@external_id", ci["external_id"]);
                    targetCmd.Parameters.AddWithValue("@external_mod_tag", ci["external_mod_tag"]);
                    targetCmd.Parameters.AddWithValue("@unique_identifier", ci["unique_identifier"]);
                    targetCmd.Parameters.AddWithValue("@external_schedule_id", ci["external_schedule_id"]);
                    targetCmd.Parameters.AddWithValue("@external_rep", ci["external_rep"]);
                    targetCmd.Parameters.AddWithValue("@response_comment", ci["response_comment"]);
                    targetCmd.Parameters.AddWithValue("@hidden", ci["hidden"]);
                    targetCmd.Parameters.AddWithValue("@has_recurrences", ci["has_recurrences"]);
                    targetCmd.Parameters.AddWithValue("@has_attendees", ci["has_attendees"]);
                    // The UUID is copied unchanged, and the rowid lookup after the insert depends
                    // on finding it again.
                    targetCmd.Parameters.AddWithValue("@UUID", ci["UUID"]);
                    targetCmd.Parameters.AddWithValue("@entity_type", ci["entity_type"]);
                    targetCmd.Parameters.AddWithValue("@priority", ci["priority"]);
                    // due_date is read at ordinal 35; completion_date and creation_date follow at
                    // 38 and 39.
                    targetCmd.Parameters.AddWithValue("@due_date", (DBNull.Value == ci.GetValue(35)) ? ci.GetValue(35) : ci.GetDouble(35));
                    targetCmd.Parameters.AddWithValue("@due_tz", ci["due_tz"]);
                    targetCmd.Parameters.AddWithValue("@due_all_day", ci["due_all_day"]);
                    targetCmd.Parameters.AddWithValue("@completion_date", (DBNull.Value == ci.GetValue(38)) ? ci.GetValue(38) : ci.GetDouble(38));
                    targetCmd.Parameters.AddWithValue("@creation_date", (DBNull.Value == ci.GetValue(39)) ? ci.GetValue(39) : ci.GetDouble(39));
                    // conference is the last column that every layout shares, so every version
                    // needs all the parameters up to here.
                    targetCmd.Parameters.AddWithValue("@conference", ci["conference"]);

                    // The columns from display_order onward exist in every layout except "5", so
                    // they are bound for "6" through "9".
                    if (minIOSVersion != "5")
                    {
                        targetCmd.Parameters.AddWithValue("@display_order", ci["display_order"]);
                        targetCmd.Parameters.AddWithValue("@created_by_id", ci["created_by_id"]);
                        targetCmd.Parameters.AddWithValue("@modified_by_id", ci["modified_by_id"]);
                        // shared_item_created_date is ordinal 44, and shared_item_modified_date
                        // below is 46.
                        targetCmd.Parameters.AddWithValue("@shared_item_created_date", (DBNull.Value == ci.GetValue(44)) ? ci.GetValue(44) : ci.GetDouble(44));
                        targetCmd.Parameters.AddWithValue("@shared_item_created_tz", ci["shared_item_created_tz"]);
                        targetCmd.Parameters.AddWithValue("@shared_item_modified_date", (DBNull.Value == ci.GetValue(46)) ? ci.GetValue(46) : ci.GetDouble(46));
                        targetCmd.Parameters.AddWithValue("@shared_item_modified_tz", ci["shared_item_modified_tz"]);
                        targetCmd.Parameters.AddWithValue("@invitation_changed_properties", ci["invitation_changed_properties"]);
                        targetCmd.Parameters.AddWithValue("@default_alarm_removed", ci["default_alarm_removed"]);
                        // phantom_master, ordinal 50, is the last column of the "6" layout.
                        targetCmd.Parameters.AddWithValue("@phantom_master", ci["phantom_master"]);
                    }

                    // participation_status_modified_date, ordinal 51, exists from the "7" layout
                    // on.
                    if (minIOSVersion == "7" || minIOSVersion == "8" || minIOSVersion == "9")
                    {
                        targetCmd.Parameters.AddWithValue("@participation_status_modified_date", (DBNull.Value == ci.GetValue(51)) ? ci.GetValue(51) : ci.GetDouble(51));

                        // These four columns are read by name, so their position in the select
                        // doesn't matter.
                        if (minIOSVersion == "8" || minIOSVersion == "9")
                        {
                            targetCmd.Parameters.AddWithValue("@calendar_scale", ci["calendar_scale"]);
                            targetCmd.Parameters.AddWithValue("@travel_time", ci["travel_time"]);
                            targetCmd.Parameters.AddWithValue("@travel_advisory_behavior", ci["travel_advisory_behavior"]);
                            targetCmd.Parameters.AddWithValue("@start_location_id", ci["start_location_id"]);

                            // suggestion_id is bound only for "8", matching the insert for that
                            // version; the "9" select does not include it.
                            if (minIOSVersion == "8")
                            {
                                targetCmd.Parameters.AddWithValue("@suggestion_id", ci["suggestion_id"]);
                            }
                        }
                    }


                    // The new row is written here. Its rowid is assigned by the target database
                    // and is not known until the lookup below.
                    targetCmd.ExecuteNonQuery(); //CalendarItemIdentifier Insertion

                    //Query for ROWID
                    targetCmd.CommandText = "select rowid from CalendarItem where uuid=@uuid";
                    // The parameters from the insert stay in targetCmd's collection, and this
                    // select uses only @uuid, which holds the source UUID just inserted.
                    targetCmd.Parameters.AddWithValue("@uuid", ci["UUID"]);
                    // ExecuteScalar returns the first column of the first matching row, or null
                    // when no row matches.
                    object obj_TargetCalendarItemRowid = targetCmd.ExecuteScalar();
                    // Convert.ToInt32 turns a null result into 0. So 0 means the lookup found
                    // nothing, which differs from -1 for a missing source row. With a matching row
                    // at rowid 42, 42 is returned.
                    returnVal = Convert.ToInt32(obj_TargetCalendarItemRowid);
                }
            }

            // The result is -1 when there was no source row, 0 when the UUID was not found in the
            // target, and otherwise the target row number.
            return returnVal;
        }
    }
}
