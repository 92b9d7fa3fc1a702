/*
 * Holds a list of weekly time windows, serialized as a data contract, and answers whether the
 * current local time falls inside any of them.
 */
#region using

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

#endregion

namespace DorbeVan.Manager.Automation {
    [DataContract]
    public class Schedule {
        #region Global Members

        [DataMember] public List<ScheduleDay> Schedules;

        #endregion

        #region Init

        public Schedule() {
            Schedules = new List<ScheduleDay>();
        }

        #endregion

        #region Manipulate

        public void Add(DayOfWeek day, TimeSpan start, TimeSpan stop) {
            var item = new ScheduleDay { Day = day, Start = start, Stop = stop };
            // The list is recreated when null, which can happen after deserialization because the
            // data contract serializer does not run the constructor.
            if (Schedules == null) {
                Schedules = new List<ScheduleDay>();
            }

            Schedules.Add(item);
        }

        public void Add(ScheduleDay sch) {
            if (Schedules == null) {
                Schedules = new List<ScheduleDay>();
            }

            if (sch != null) {
                Schedules.Add(sch);
            }
        }

        #endregion

        #region Calculate

        /// <summary>
        /// Bounds are exclusive. With Start 09:00 and Stop 17:00 on Monday, Monday 09:00:00 gives
        /// false and 12:30 gives true. A window whose Stop is not after its Start never matches,
        /// and a null or empty list counts as always on schedule.
        /// </summary>
        public bool OnSchedule() {
            if (Schedules != null && Schedules.Count > 0) {
                var now = DateTime.Now;
                foreach (var schedule in Schedules) {
                    if (now.DayOfWeek == schedule.Day && schedule.Start.CompareTo(now.TimeOfDay) < 0 &&
                        schedule.Stop.CompareTo(now.TimeOfDay) > 0) {
                        return true; // a schedule day, and within time
                    }
                }

                return false; // no schedule day within time
            }

            return true; // no schedule
        }

        #endregion
    }
}
