/*
 * A condition adds itself to its block when constructed. Without a delegate, its check returns a
 * flag that is true only during its own checkAllConditions call, so it passes only when the block
 * is evaluated through it.
 */
namespace ni.game.logic.features {
	using System;
	using ni.utils.str;
	using Callbacks;

	public class Condition {
		private Boolean context;
		public readonly BoolDelegate check;
		private readonly ConditionBlock myConditionBlock;
		public Str type;

		public Condition(ConditionBlock conditionBlock, BoolDelegate checkDelegate = null) {
			myConditionBlock = conditionBlock;
			myConditionBlock.myConditions.Add(this);

			if(checkDelegate != null) {
				check = checkDelegate;
			} else {
				check = () => context;
			}
		}

		public Boolean checkAllConditions() {
			context = true;
			Boolean result = myConditionBlock.checkAllConditions();
			context = false;
			return result;
		}
	}
}
