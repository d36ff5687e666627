/*
 * Holds gold, food and treasure amounts that battles and cities pass between each other. Addition
 * and scaling work field by field and return a new instance, leaving the operands unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Logic {
    public class CityResource : Resource {
        public CityResource() {

        }

        public int Gold { get; set; }
        public int Food { get; set; }
        public int Treasure { get; set; }

        /// <summary>
        /// Lists only positive amounts, food then gold then treasure, joined by commas. Food 0 and
        /// Gold 50 give just the gold entry.
        /// </summary>
        public override string ToString() {
            var els = new List<string>();
            if (Food > 0) {
                els.Add(String.Format("{0}石米", Food));
            }

            if (Gold > 0) {
                els.Add(String.Format("{0}两金", Gold));
            }

            if (Treasure > 0) {
                els.Add(String.Format("{0}个宝", Treasure));
            }

            return String.Join(",", els.ToArray());
        }

        /// <summary>
        /// Tests the sum, so amounts that cancel out, such as Gold 10 and Food -10, also count as
        /// nothing.
        /// </summary>
        public bool IsNothing() {
            return (Gold + Food + Treasure) == 0;
        }
        public static CityResource operator +(CityResource lsrc, CityResource rsrc) {
            return new CityResource() {
                Gold = lsrc.Gold + rsrc.Gold,
                Food = lsrc.Food + rsrc.Food,
                Treasure = lsrc.Treasure + rsrc.Treasure
            };
        }
        /// <summary>
        /// Each field is truncated toward zero after scaling: Gold 301 × 0.5 = 150.5 becomes 150.
        /// </summary>
        public static CityResource operator *(CityResource lsrc, float rate) {
            return new CityResource() {
                Gold = (int)(lsrc.Gold * rate),
                Food = (int)(lsrc.Food * rate),
                Treasure = (int)(lsrc.Treasure * rate)
            };
        }
    }
}
