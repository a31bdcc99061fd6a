/*
 * Holds a layout element's position and size as four calc variables (x, y, width, height) that
 * Anchor reads and writes, plus a list of rule links shared with other holders. addAlignmentRule
 * puts one RuleLink object into both holders' lists, so either side can find it and remove it.
 * Each removal method takes a link out of both lists and calls removeRule on its CalcRule. The
 * list is created lazily on first access, so holders without rules allocate none.
 */
using ni.utils.calc;
using ni.utils.str;

namespace ni.ui.alignment
{
    public class AlignmentHolder
    {
        private static readonly Str str_x = Str.create("x");
        private static readonly Str str_y = Str.create("y");
        private static readonly Str str_width = Str.create("width");
        private static readonly Str str_height = Str.create("height");

        /// <summary>
        /// Each variable starts at 0 until a placement or sizing call sets it.
        /// </summary>
        private readonly CalcVarFloat myCalcVarX = new CalcVarFloat(str_x, 0f, 0f, "");
        private readonly CalcVarFloat myCalcVarY = new CalcVarFloat(str_y, 0f, 0f, "");
        private readonly CalcVarFloat myCalcVarHeight = new CalcVarFloat(str_height, 0f, 0f, "");
        private readonly CalcVarFloat myCalcVarWidth = new CalcVarFloat(str_width, 0f, 0f, "");

        private System.Collections.Generic.List<RuleLink> myAlignmentLinks;

        /// <summary>
        /// Shared by both holders it connects; Source is the holder addAlignmentRule was called on.
        /// </summary>
        private class RuleLink
        {
            public AlignmentHolder Source;
            public AlignmentHolder Target;
            public CalcRule myCalcRule;
        }

        /// <summary>
        /// The same link goes into this holder's list and linkedObject's list, so a holder's list
        /// only holds links where it is Source or Target.
        /// </summary>
        public void addAlignmentRule(AlignmentHolder linkedObject, CalcRule rule)
        {
            RuleLink link = new RuleLink();
            link.myCalcRule = rule;
            link.Source = this;
            link.Target = linkedObject;

            _addAlignmentRule(link);
            linkedObject._addAlignmentRule(link);
        }

        /// <summary>
        /// Detaches every link with linkedObject at either end from both lists and drops its rule;
        /// i-- is needed because removing from this list shifts the next link into slot i.
        /// </summary>
        public void removeAlignmentRules(AlignmentHolder linkedObject)
        {
            System.Collections.Generic.List<RuleLink> links = getAlignmentLinks();
            for (int i = 0; i < links.Count; i++)
            {
                RuleLink link = links[i];
                if (link.Source == linkedObject || link.Target == linkedObject)
                {
                    _removeAlignmentRule(link);
                    linkedObject._removeAlignmentRule(link);

                    link.myCalcRule.removeRule();
                    i--;
                }
            }
        }

        /// <summary>
        /// Finds links whose rule matches and detaches each from both of its holders, whichever
        /// side this holder is on, then drops the rule.
        /// </summary>
        public void removeAlignmentRule(CalcRule rule)
        {
            System.Collections.Generic.List<RuleLink> links = getAlignmentLinks();
            for (int i = 0; i < links.Count; i++)
            {
                RuleLink link = links[i];
                if (link.myCalcRule == rule)
                {
                    link.Source._removeAlignmentRule(link);
                    link.Target._removeAlignmentRule(link);

                    link.myCalcRule.removeRule();
                }
            }
        }

        /// <summary>
        /// Checks both ends because the linked holder may have been Source or Target when the rule
        /// was added.
        /// </summary>
        public bool hasAlignmentRule(AlignmentHolder linkedObject)
        {
            System.Collections.Generic.List<RuleLink> links = getAlignmentLinks();
            for (int i = 0, size = links.Count; i < size; i++)
            {
                RuleLink link = links[i];
                if (link.Source == linkedObject || link.Target == linkedObject)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Detaches each link from the holder at the other end only and clears this list
        /// afterwards, so the list is not changed while the loop walks it.
        /// </summary>
        public void removeAlignmentRules()
        {
            System.Collections.Generic.List<RuleLink> links = getAlignmentLinks();
            for (int i = 0, size = links.Count; i < size; i++)
            {
                RuleLink link = links[i];
                link.myCalcRule.removeRule();
                if (link.Source == this)
                {
                    link.Target._removeAlignmentRule(link);
                }
                else
                {
                    link.Source._removeAlignmentRule(link);
                }
            }

            links.Clear();
        }

        public CalcVarFloat getWidthCalcVar()
        {
            return myCalcVarWidth;
        }

        public CalcVarFloat getHeightCalcVar()
        {
            return myCalcVarHeight;
        }


        public CalcVarFloat getAbsoluteX()
        {
            return myCalcVarX;
        }

        public CalcVarFloat getAbsoluteY()
        {
            return myCalcVarY;
        }

        /// <summary>
        /// Lazy creation; every list access goes through here.
        /// </summary>
        private System.Collections.Generic.List<RuleLink> getAlignmentLinks()
        {
            if (myAlignmentLinks == null)
            {
                myAlignmentLinks = new System.Collections.Generic.List<RuleLink>();
            }
            return myAlignmentLinks;
        }

        private void _addAlignmentRule(RuleLink link)
        {
            getAlignmentLinks().Add(link);
        }

        private void _removeAlignmentRule(RuleLink link)
        {
            getAlignmentLinks().Remove(link);
        }
    }
}
