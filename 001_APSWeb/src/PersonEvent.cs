/*
 * Data holder for one record that links a person, a time, a system, a module, an event and a key
 * code. The three Text properties turn each id and name pair into a display string.
 */
using System;

namespace APSWeb
    {
    public class PersonEvent
        {
        #region properties
        /// <summary>
        /// The ids default to -1, which the Text properties show as "?" until an id is set;
        /// _idPerson and _keyCode default to 0.
        /// </summary>
        private DateTime _dateTime = DateTime.MinValue;
        private int _idPerson;
        private int _idSystem = -1;
        private string _systemName = string.Empty;
        private int _idModule = -1;
        private string _moduleName = string.Empty;
        private int _idEvent = -1;
        private string _eventName = string.Empty;
        private int _keyCode;

        public int IdPerson
            {
            get { return _idPerson; }
            set { _idPerson = value; }
            }

        public DateTime DateTime
            {
            get { return _dateTime; }
            set { _dateTime = value; }
            }

        public int IdSystem
            {
            get { return _idSystem; }
            set { _idSystem = value; }
            }

        public string SystemName
            {
            get { return _systemName; }
            set { _systemName = value; }
            }

        /// <summary>
        /// A negative id gives "?", a non-empty name is returned as is, and otherwise the id is
        /// returned as text; for example, IdSystem 3 with an empty name gives "3".
        /// </summary>
        public string SystemText
            {
            get
                {
                if (IdSystem < 0)
                    {
                    return "?";
                    }
                else
                    {
                    // A null name is returned as null, because null is not equal to string.Empty.
                    if (SystemName != string.Empty)
                        {
                        return SystemName;
                        }
                    else
                        {
                        return IdSystem.ToString();
                        }
                    }
                }
            }

        public int IdModule
            {
            get { return _idModule; }
            set { _idModule = value; }
            }

        /// <summary>
        /// Same rule as SystemText, applied to IdModule and ModuleName.
        /// </summary>
        public string ModuleText
            {
            get
                {
                if (IdModule < 0)
                    {
                    return "?";
                    }
                else
                    {
                    if (ModuleName != string.Empty)
                        {
                        return ModuleName;
                        }
                    else
                        {
                        return IdModule.ToString();
                        }
                    }
                }
            }

        public string ModuleName
            {
            get { return _moduleName; }
            set { _moduleName = value; }
            }

        public int IdEvent
            {
            get { return _idEvent; }
            set { _idEvent = value; }
            }

        public string EventName
            {
            get { return _eventName; }
            set { _eventName = value; }
            }

        /// <summary>
        /// Same rule as SystemText, applied to IdEvent and EventName.
        /// </summary>
        public string EventText
            {
            get
                {
                if (IdEvent < 0)
                    {
                    return "?";
                    }
                else
                    {
                    if (EventName != string.Empty)
                        {
                        return EventName;
                        }
                    else
                        {
                        return IdEvent.ToString();
                        }
                    }
                }
            }

        public int KeyCode
            {
            get { return _keyCode; }
            set { _keyCode = value; }
            }
        #endregion

        #region constructors
        public PersonEvent()
            {
            }

        /// <summary>
        /// Sets every field from its argument; the chained empty constructor adds nothing beyond
        /// the field initializers.
        /// </summary>
        public PersonEvent(int idPerson, DateTime dateTime, int idSystem, string systemName, int idModule, string moduleName, int idEvent, string eventName, int keyCode)
            : this()
            {
            _idPerson = idPerson;
            _dateTime = dateTime;
            _idSystem = idSystem;
            _systemName = systemName;
            _idModule = idModule;
            _moduleName = moduleName;
            _idEvent = idEvent;
            _eventName = eventName;
            _keyCode = keyCode;
            }
        #endregion
        }
    }
