/*
 * Reads a game resource definition and registers it as a float or int variable in the main logic.
 * It also registers an int counter named "global.<name>.incremented.counter", tagged
 * clearAfterLevelLoading. Every increase of the resource is added to that counter, except for a
 * resource named "workers".
 */
using System;

namespace ni.game.gameresources {
	using ni.game.logic;
	using ni.serialization;
	using ni.utils.calc;
	using ni.utils.str;

	public class GameResource : ISerializable {
		public void serialize(JsonSerializer serializer) {
		}

		public void unSerialize(JsonSerializer serializer) {
			myName = serializer.getStr("name");
			myIcon = serializer.getStr("icon");
			myIcon2 = serializer.getStr("icon2");

			Str type = serializer.getStr("type");
			string range = serializer.getString("range", string.Empty);

			LogicManager lm = Application.Game2.MainLogic;

			Str tag = serializer.getStr("tag");
			// Any type other than "float", including a missing one, creates an int variable.
			if (type == str_float) {
				myCalcVar = lm.addVariableFloat(myName, tag, serializer.getFloat("default", 0), range);
			} else {
				myCalcVar = lm.addVariableInt(myName, tag, serializer.getInt("default", 0), range);
			}

			myCalcVarIncremented = Application.Game2.MainLogic.addVariableInt(Str.create("global." + myCalcVar.getName().String + ".incremented.counter"), str_clearAfterLevelLoading, 0, string.Empty);

			if (myCalcVar.getName() != str_workers) {
				myCalcVar.addValueListener(setValueListener);
			}
		}

		/// <summary>
		/// A change from 20 to 25 adds 5 to the incremented counter; decreases are ignored.
		/// </summary>
		public void setValueListener(CalcVarBase calcVar, float o, float n) {
			float v = n - o;
			if (v > 0) {
				myCalcVarIncremented.inc(v);
			}
		}
		
		public Str getName() {
			return myName;
		}
		
		public Str getIcon() {
			// A null or empty icon falls back to the resource name.
			if (!Str.isNullOrEmpty(myIcon)) {
				return myIcon;
			}

			return myName;
		}

		public Str getIcon2() {
			return myIcon2;
		}

		public CalcVarBase getValue() {
			return myCalcVar;
		}

		private readonly static Str str_float = Str.create("float");
		private readonly static Str str_workers = Str.create("workers");
		private static readonly Str str_clearAfterLevelLoading = Str.create("clearAfterLevelLoading");

		private Str myName;
		private Str myIcon;
		private Str myIcon2;
		private CalcVarBase myCalcVar;
		private CalcVarBase myCalcVarIncremented;
	}
}
