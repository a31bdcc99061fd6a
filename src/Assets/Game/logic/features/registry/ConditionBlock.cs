/*
 * Checks its conditions in insertion order and stops at the first one that fails; an empty block
 * returns true.
 */
namespace ni.game.logic.features {
	using System;
	using System.Collections.Generic;

	public class ConditionBlock {
		public readonly List<Condition> myConditions = new List<Condition>();

		public Boolean checkAllConditions() {
			for(Int32 i = 0; i < myConditions.Count; i++) {
				if(!myConditions[i].check()) {
					return false;
				}
			}
			return true;
		}
	}
}
