/*
 * Serializable automation rule that adds a manager action and a success flag to AutoLogic. The
 * constructor passes name, parameter, condition and sort to the base class and stores the other
 * two values itself.
 */
using System.Runtime.Serialization;

namespace DorbeVan.Manager.Automation {
    [DataContract]
	public class AutoMediaLogic :AutoLogic {
        [DataMember]
        public bool Success;
        [DataMember]
        public AutoAction AAction;

        /// <summary>
        /// Media action item refer manager.Action
        /// </summary>
        /// <param name="aAction">manager action</param>
        /// <param name="cond">condition</param>
		public AutoMediaLogic(string name, AutoAction aAction, bool success, string parameter, AutoCond cond, int sort) :
            base(name, parameter, cond, sort) {
            AAction = aAction;
			Success = success;
		}
	}
}
