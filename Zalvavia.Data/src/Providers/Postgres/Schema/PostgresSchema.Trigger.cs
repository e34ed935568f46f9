/*
 * Represents a PostgreSQL trigger whose Code holds only the PL/pgSQL body. Event, timing and level
 * are kept as private enums and exposed as DDL keywords. When they are not set, the event falls
 * back to the trigger name's suffix and the timing to AFTER. GetDdlCreate wraps the body in a
 * trigger function named like the trigger and then creates the trigger that calls it, so the two
 * statements must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalvavia.Data.Profiling;
using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.Postgres.Schema
{
    [ObjectType(DbSchemaObjectType.Trigger)]
    public class PostgresSchemaTrigger : DbSchemaCodeObject
    {
        /// <summary>
        /// These stay null until set by the Event or Timing setter or first read by a getter, which
        /// then stores a default.
        /// </summary>
        private TriggerEvent? _event = null;
        private TriggerTiming? _timing = null;
        /// <summary>
        /// This field is not nullable, so its default is the first enum member, Row, and Level
        /// reads ROW until set otherwise.
        /// </summary>
        private TriggerLevel _level;

        [ObjectProperty(false)]
        public string Code
        {
            get;
            set;
        }

        [ObjectProperty(CustomComparerType = typeof(CodeBodyComparer))]
        public string CodeBody
        {
            get
            {
                // CodeBody and Code are the same text, and setting either sets both.
                return Code;
            }
            protected set	// Required for deserialization.
            {
                Code = value;
            }
        }

        [ObjectProperty()]
        public string Event
        {
            get
            {
                if (_event == null)
                {
                    // The event is read from the name's text after the last underscore; for
                    // example, 'orders_audit_upd' gives UPDATE, and an unknown suffix throws. The
                    // result is cached, so a later rename doesn't change it.
                    switch (Name.Split('_').Last().ToUpperInvariant())
                    {
                        case "INS":
                            _event = TriggerEvent.Insert;
                            break;
                        case "UPD":
                            _event = TriggerEvent.Update;
                            break;
                        case "DEL":
                            _event = TriggerEvent.Delete;
                            break;
                        case "TRUNC":
                            _event = TriggerEvent.Truncate;
                            break;
                        default:
                            throw new Exception("Cannot retrieve trigger event from trigger name.");
                    }
                }

                switch (_event)
                {
                    case TriggerEvent.Insert:
                        return "INSERT";
                    case TriggerEvent.Update:
                        return "UPDATE";
                    case TriggerEvent.Delete:
                        return "DELETE";
                    case TriggerEvent.Truncate:
                        return "TRUNCATE";
                }

                return null;
            }
            set		// Required for deserialization.
            {
                // Matching is case-insensitive, and any other value throws, as it does in the
                // Timing and Level setters.
                switch (value.ToUpperInvariant())
                {
                    case "INSERT":
                        _event = TriggerEvent.Insert;
                        break;
                    case "UPDATE":
                        _event = TriggerEvent.Update;
                        break;
                    case "DELETE":
                        _event = TriggerEvent.Delete;
                        break;
                    case "TRUNCATE":
                        _event = TriggerEvent.Truncate;
                        break;
                    default:
                        throw new Exception("Cannot determine trigger event from value \"" + value + "\".");
                }
            }
        }

        [ObjectProperty()]
        public string Timing
        {
            get
            {
                if (_timing == null)
                {
                    // When timing was never set, AFTER is stored and used from then on.
                    _timing = TriggerTiming.After;
                }

                switch (_timing)
                {
                    case TriggerTiming.After:
                        return "AFTER";
                    case TriggerTiming.Before:
                        return "BEFORE";
                }

                return null;
            }
            set		// Required for deserialization.
            {
                switch (value.ToUpperInvariant())
                {
                    case "AFTER":
                        _timing = TriggerTiming.After;
                        break;
                    case "BEFORE":
                        _timing = TriggerTiming.Before;
                        break;
                    default:
                        throw new Exception("Cannot determine trigger type from value \"" + value + "\".");
                }
            }
        }

        [ObjectProperty()]
        public string Level
        {
            get
            {
                if (_level == TriggerLevel.Statement)
                {
                    return "STATEMENT";
                }
                else
                {
                    return "ROW";
                }
            }
            set		// Required for deserialization.
            {
                switch (value.ToUpperInvariant())
                {
                    case "ROW":
                        _level = TriggerLevel.Row;
                        break;
                    case "STATEMENT":
                        _level = TriggerLevel.Statement;
                        break;
                    default:
                        throw new Exception("Cannot determine trigger level from value \"" + value + "\".");
                }
            }
        }

        /// <summary>
        /// The trigger function takes no arguments, returns TRIGGER, and uses CREATE OR REPLACE, so
        /// re-running replaces its body. The $BODY$ dollar quoting lets Code contain single quotes
        /// without escaping.
        /// </summary>
        public override IEnumerable<string> GetDdlCreate()
        {
            StringBuilder sb = new StringBuilder();

            // Trigger function.
            sb.AppendLine($"CREATE OR REPLACE FUNCTION {ToQE(Schema.Name)}.{ToQE(Name)}()");
            sb.AppendLine("RETURNS TRIGGER AS");
            sb.AppendLine("$BODY$");
            sb.Append(Code);
            sb.AppendLine("$BODY$");
            sb.AppendLine("LANGUAGE plpgsql;");

            yield return sb.ToString();

            // Actual trigger.
            sb = new StringBuilder();
            // Plain CREATE TRIGGER fails when a trigger of that name already exists on the table.
            // With Timing AFTER, Event INSERT and Level ROW, the lines read 'AFTER INSERT' and
            // 'FOR EACH ROW'.
            sb.AppendLine($"CREATE TRIGGER {ToQE(Name)}");
            sb.AppendLine($"{Timing} {Event}");
            sb.AppendLine($"ON {ToQE(Schema.Name)}.{ToQE(Parent.Name)}");
            sb.AppendLine($"FOR EACH {Level}");
            sb.AppendLine($"EXECUTE PROCEDURE {ToQE(Schema.Name)}.{ToQE(Name)}();");

            yield return sb.ToString();
        }

        public override IEnumerable<string> GetDdlDrop()
        {
            // Only the trigger is dropped; the function from GetDdlCreate remains until the next
            // create replaces it.
            yield return $"DROP TRIGGER IF EXISTS {ToQE(Name)} ON {ToQE(Schema.Name)}.{ToQE(Parent.Name)} CASCADE";
        }

        private enum TriggerEvent
        {
            Insert,
            Update,
            Delete,
            Truncate
        }

        private enum TriggerTiming
        {
            After,
            Before
        }

        private enum TriggerLevel
        {
            Row,
            Statement
        }
    }
}
