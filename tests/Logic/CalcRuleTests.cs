/*
 * A LogicManager rule over two variables recomputes its target whenever a source still in its list
 * changes, until the rule is removed; value listeners hear only changes that alter the value.
 */
using System.Collections.Generic;
using ni.game.logic;
using ni.utils.calc;
using ni.utils.str;
using Xunit;

namespace Tests.Logic
{
    public class CalcRuleTests
    {
        private static readonly Str gold = Str.create("gold");
        private static readonly Str wood = Str.create("wood");
        private static readonly Str total = Str.create("total");

        [Fact]
        public void RuleRecomputesTargetWhenSourceChanges()
        {
            var logic = new LogicManager();
            CalcVarBase goldVar = logic.addVariableInt(gold, Str.Empty, 10);
            CalcVarBase woodVar = logic.addVariableFloat(wood, Str.Empty, 2.5f);
            CalcVarBase totalVar = logic.addVariableFloat(total, Str.Empty, 0f);

            CalcRule rule = logic.addRule(Str.create("sum"), new[] { gold, wood }, total);
            // total = gold + 2 × wood: with gold 20 and wood 2.5 it is 25, and wood 3 gives 26,
            // both without a call to calculate.
            rule.delegateCalcFunction = () => goldVar.getValue() + woodVar.getValue() * 2f;

            goldVar.setValue(20);
            Assert.Equal(25f, totalVar.getValue());
            woodVar.inc(0.5f);
            Assert.Equal(26f, totalVar.getValue());

            // an int variable rounds what it is given, halves away from zero
            goldVar.setValue(3.5f);
            // 3.5 becomes 4, so total is 4 + 3 × 2 = 10.
            Assert.Equal(4f, goldVar.getValue());
            Assert.Equal(10f, totalVar.getValue());
            // 4 − 6.5 = −2.5, rounded to −3; total is −3 + 6 = 3.
            goldVar.dec(6.5f);
            Assert.Equal(-3f, goldVar.getValue());
            Assert.Equal(3f, totalVar.getValue());

            // a source taken out of the rule's list (as BaseObject does for a removed child) no longer drives it
            rule.getSourceValues().Remove(woodVar);
            woodVar.setValue(10f);
            Assert.Equal(3f, totalVar.getValue());
            // A direct calculate still reads the dropped source: −3 + 10 × 2 = 17.
            rule.calculate();
            Assert.Equal(17f, totalVar.getValue());

            rule.removeRule();
            goldVar.setValue(100);
            Assert.Equal(17f, totalVar.getValue());
        }

        [Fact]
        public void ValueListenersHearOnlyRealChanges()
        {
            var changes = new List<string>();
            // "5" makes an int variable and "2.5" a float one, as the type checks at the end show.
            CalcVarBase counter = CalcVarBase.createFromStringValue(Str.create("counter"), "5");
            ulong id = counter.addValueListener((calcVar, oldValue, newValue) => changes.Add(oldValue + ">" + newValue));

            // Only inc (5 to 6) and the return to the default 5 change the value. Setting the same
            // value is not heard, and after removal neither is the set to 9.
            counter.setValue(5);
            counter.inc();
            counter.setValue(6f);
            counter.setDefaultValue();
            counter.removeValueListener(id);
            counter.setValue(9);

            Assert.Equal(new List<string> { "5>6", "6>5" }, changes);
            Assert.IsType<CalcVarInt>(counter);
            Assert.IsType<CalcVarFloat>(CalcVarBase.createFromStringValue(Str.create("speed"), "2.5"));
        }
    }
}
