/*
 * Checks the SelriZa pieces the Optimise job combines: buckling-mode classification and capacity,
 * efficiency weighting, annealing acceptance, centre placement, aspect-ratio rounding, the four
 * shape rules, and one whole PerforationStep. Plates are built on a fixed 250 × 100 plate through
 * Plate and Centred and checked against the shared Limits. Draw replaces the random source so that
 * every accept-or-reject decision is fixed by the value it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelriZa;
using Xunit;

namespace Abalone.Tests
{
    /// <summary>The SelriZa rules the Optimise job rests on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Plate dimensions and material arguments are fixed; the sixth argument is set to l / h,
        /// so it always agrees with the hole size, unlike the Dimension Error case in InputTests.
        /// </summary>
        private static Geometry Plate(double l, double h, int n_c, int n_r, double[] c_x, double[] c_y) =>
            new Geometry(250, 100, 1, 203400, 0.3, l / h, l, h, n_c, n_r, c_x.ToList(), c_y.ToList());

        /// <summary>
        /// Places one hole at (125, 50), the centre of the 250 × 100 plate.
        /// </summary>
        private static Geometry Centred(double l, double h) => Plate(l, h, 1, 1, new[] { 125.0 }, new[] { 50.0 });

        /// <summary>
        /// Judging by the Constraints defaults in JobTests, these limits are A_min 1, h_min 10,
        /// s_x_max 100 and s_y_max 50.
        /// </summary>
        private static readonly Constraints Limits = new Constraints(1, 10, 10, 100, 10, 10, 50, 10);

        /// <summary>A random source that always draws the same value.</summary>
        private class Draw : Random
        {
            /// <summary>
            /// NextDouble always returns the fixed value and Next(int) always returns 0, so any
            /// random index pick selects the first candidate.
            /// </summary>
            private readonly double value;
            internal Draw(double value) => this.value = value;
            public override double NextDouble() => value;
            public override int Next(int maxValue) => 0;
        }

        [Theory]
        [InlineData(5, 5, new[] { 125.0 }, new[] { 50.0 }, "WPB")]
        [InlineData(40, 40, new[] { 100.0 }, new[] { 50.0 }, "INT")]
        [InlineData(35, 70, new[] { 125.0 }, new[] { 50.0 }, "LPB_A")]
        [InlineData(35, 70, new[] { 125.0 }, new[] { 45.0 }, "USB")]
        [InlineData(35, 70, new[] { 60.0, 190.0 }, new[] { 50.0 }, "LPB_B")]
        [InlineData(35, 70, new[] { 100.0, 150.0 }, new[] { 50.0 }, "LPB_A")]
        [InlineData(60, 20, new[] { 125.0 }, new[] { 35.0, 65.0 }, "ESB")]
        public void TheClassifierGivesTheBucklingMode(double l, double h, double[] c_x, double[] c_y, string mode)
        {
            // The geometry's own fields and the explicit arguments describe the same layout. The
            // 35 × 70 rows show that position alone changes the mode: centred gives LPB_A, a row
            // moved to 45 gives USB, and columns at 60/190 or 100/150 give LPB_B or LPB_A
            // respectively.
            var geometry = Plate(l, h, c_x.Length, c_y.Length, c_x, c_y);
            Assert.Equal(mode, Capacity.localBucklingMode(geometry, l, h, c_x.Length, c_y.Length, c_x, c_y).ToString());
        }

        [Theory]
        [InlineData(40, 40, new[] { 125.0 }, new[] { 50.0 }, 0.8593)]
        [InlineData(15, 15, new[] { 125.0 }, new[] { 37.5, 62.5 }, 0.9549)]
        [InlineData(35, 70, new[] { 60.0, 190.0 }, new[] { 50.0 }, 1.4811)]
        public void TheCapacityFollowsTheFormulaOfItsMode(double l, double h, double[] c_x, double[] c_y, double ratio)
        {
            var geometry = Plate(l, h, c_x.Length, c_y.Length, c_x, c_y);
            // The unperforated capacity depends only on the fixed plate, so it is 76.0055 in every
            // row.
            Assert.Equal(76.0055, Capacity.unperforatedCapacity(geometry), 4);
            // The mode's formula is checked through the ratio to the unperforated value; the third
            // row's ratio, 1.4811, is above 1.
            Assert.Equal(ratio, Capacity.predictedCapacity(geometry, l, h, c_x.Length, c_y.Length, c_x, c_y) / Capacity.unperforatedCapacity(geometry), 4);
        }

        [Fact]
        public void EfficiencyModesWeighTheColumnsOrTheRows()
        {
            var geometry = Plate(15, 15, 2, 1, new[] { 100.0, 150.0 }, new[] { 50.0 });
            // Two 15 × 15 holes remove 450 from the plate's 250 × 100 = 25000, so the Default
            // efficiency equals the capacity ratio scaled by 25000 / 24550.
            var (capacity, efficiency) = Geometry.PredictedValues(geometry, EfficiencyMode.Default, 2);
            Assert.Equal(25000 / (25000 - 450.0) * capacity / Capacity.unperforatedCapacity(geometry), efficiency, 12);
            // For this geometry, EfficiencyA gives half of the Default value and EfficiencyB gives
            // it divided by 1 + e.
            Assert.Equal(efficiency / 2, Geometry.PredictedValues(geometry, EfficiencyMode.EfficiencyA, 2).Item2, 12);
            Assert.Equal(efficiency / (1 + Math.E), Geometry.PredictedValues(geometry, EfficiencyMode.EfficiencyB, 2).Item2, 12);
        }

        [Theory]
        [InlineData(CoolingSchedule.Linear, 1, 0.6)]
        [InlineData(CoolingSchedule.Linear, 5, 1e-5)]
        [InlineData(CoolingSchedule.Exponential, 2, 0.16)]
        [InlineData(CoolingSchedule.Logarithmic, 2, 1.1422)]
        [InlineData(CoolingSchedule.Reciprocal, 2, 0.5556)]
        [InlineData(CoolingSchedule.Quadratic, 2, 0.3846)]
        [InlineData(CoolingSchedule.Default, 2, 0.16)]
        public void AWorseCandidateIsAcceptedWithTheCooledProbability(CoolingSchedule schedule, int step, double temperature)
        {
            // Setting the gap to half the expected temperature makes the acceptance probability
            // e^−0.5 ≈ 0.6065 in every row, so the draw only passes if the schedule cools to
            // exactly the expected temperature. For example, Linear at step 1 expects 0.6, so the
            // first argument is 1.3. Default expects the same 0.16 as Exponential.
            double worse = temperature * 0.5;
            double probability = Math.Exp(-worse / temperature);
            // Draws 0.2% below the probability must be accepted and 0.2% above must be rejected,
            // which pins the temperature to about four significant figures.
            Assert.True(new Annealing(1 + worse, 1, step, schedule, 0.4, 1, new Draw(probability * 0.998)).acceptance());
            Assert.False(new Annealing(1 + worse, 1, step, schedule, 0.4, 1, new Draw(probability * 1.002)).acceptance());
            // When the first value is below the second, the candidate is accepted even with a draw
            // of 0.999.
            Assert.True(new Annealing(1, 2, step, schedule, 0.4, 1, new Draw(0.999)).acceptance());
        }

        [Fact]
        public void BestCentrePlacesRowsAndColumnsOrGivesNull()
        {
            var geometry = Centred(15, 15);
            // Two 15-high rows are centred about 50 and placed 25 apart; asking for six rows gives
            // null instead of centres.
            Assert.Equal(new[] { 37.5, 62.5 }, new BestCentre(geometry, Limits, 15, 15, 1, 2).locateYcentres());
            Assert.Null(new BestCentre(geometry, Limits, 15, 15, 1, 6).locateYcentres());

            // Type1 places two columns symmetric about 125 (centres summing to 250) with a clear
            // gap over 15; holes 120 long give null.
            var columns = new BestCentre(geometry, Limits, 15, 15, 2, 1).locateXcentres_Type1(50);
            Assert.Equal(250, columns[0] + columns[1], 6);
            Assert.True(columns[1] - columns[0] - 15 > 15);
            Assert.Null(new BestCentre(geometry, Limits, 120, 15, 2, 1).locateXcentres_Type1(50));

            var tall = Centred(35, 70);
            // Type2 must keep each hole at least 10 inside the plate edges, leave a clear gap of
            // at least 10, stay symmetric, and end up classified LPB_A; holes 130 long give null.
            var staggered = new BestCentre(tall, Limits, 35, 70, 2, 1).locateXcentres_Type2();
            Assert.True(staggered[0] - 17.5 >= 10 && staggered[1] + 17.5 <= 240 && staggered[1] - staggered[0] - 35 >= 10);
            Assert.Equal(250, staggered[0] + staggered[1], 6);
            Assert.Equal("LPB_A", Capacity.localBucklingMode(tall, 35, 70, 2, 1, staggered, new[] { 50.0 }).ToString());
            Assert.Null(new BestCentre(tall, Limits, 130, 70, 2, 1).locateXcentres_Type2());
        }

        [Fact]
        public void RoundARBringsTheAspectRatioBackWithinTolerance()
        {
            var geometry = Centred(10, 10);
            double[] centres = { 125.0 };
            // A ratio of 10.2/10 = 1.02 is returned as given, with the same centres array.
            var (c_x, c_y, length, height) = new RoundAR(geometry, 10.2, 10, centres, new[] { 50.0 }).roundHoleAspectRatio();
            Assert.Equal(centres, c_x);
            Assert.Equal((10.2, 10.0), (length, height));

            (c_x, c_y, length, height) = new RoundAR(geometry, 10.4, 10, new[] { 125.0 }, new[] { 50.0 }).roundHoleAspectRatio();
            // At 10.4/10 = 1.04 the length is kept and the ratio is brought back within
            // 0.975–1.025, while the y-centre stays at 50.
            Assert.Equal(10.4, length, 6);
            Assert.InRange(length / height, 0.975, 1.025);
            Assert.Equal(new[] { 50.0 }, c_y.Select(c => Math.Round(c, 6)));

            // A zero length gives null as the first returned item.
            Assert.Null(new RoundAR(geometry, 0, 10, centres, c_y).roundHoleAspectRatio().Item1);
        }

        [Theory]
        [InlineData(ShapeRuleName.S, 13.5, 1, 1)]
        [InlineData(ShapeRuleName.G, 16.5, 1, 1)]
        [InlineData(ShapeRuleName.R, 15, 2, 1)]
        [InlineData(ShapeRuleName.C, 15, 1, 2)]
        public void EachShapeRuleChangesItsPartOfTheLayout(ShapeRuleName rule, double size, int n_r, int n_c)
        {
            // From a single 15 × 15 hole, S scales both sides by 0.9 to 13.5, G scales them by 1.1
            // to 16.5, R adds a row and C adds a column. A c_x sum of 125·n_c means the columns
            // stay symmetric about the plate centre.
            var geometry = new ShapeRuleSelector(Centred(15, 15), Limits).RuleSelection(rule);
            Assert.Equal((size, size, n_r, n_c), (Math.Round(geometry.l, 6), Math.Round(geometry.h, 6), geometry.n_r, geometry.n_c));
            Assert.Equal((n_c, n_r), (geometry.c_x.Length, geometry.c_y.Length));
            Assert.Equal(125 * n_c, geometry.c_x.Sum(), 6);
        }

        [Fact]
        public void ShrinkPlacesTheHolesByTheirShrunkHeight()
        {
            // S shrinks 32 × 64 holes to 28.8 × 57.6; each centre moves outwards by the 6.4 drop
            // in height, so 90 becomes 83.6 and 160 becomes 166.4.
            var geometry = new ShapeRuleSelector(Plate(32, 64, 2, 1, new[] { 90.0, 160.0 }, new[] { 50.0 }), Limits).RuleSelection(ShapeRuleName.S);
            Assert.Equal(new[] { 83.6, 166.4 }, geometry.c_x.Select(c => Math.Round(c, 6)));
        }

        [Fact]
        public void GrowKeepsBothEdgeOffsetsAndAnUnknownRuleGivesNull()
        {
            // Growing 75 × 75 holes returns them unchanged, and the Default rule name gives null
            // instead of a geometry.
            var geometry = new ShapeRuleSelector(Centred(75, 75), Limits).RuleSelection(ShapeRuleName.G);
            Assert.Equal((75.0, 75.0), (geometry.l, geometry.h));
            Assert.Null(new ShapeRuleSelector(Centred(15, 15), Limits).RuleSelection(ShapeRuleName.Default));
        }

        [Fact]
        public void AStepDropsRulesThatWouldBreakALimitAndRestoresARejectedLayout()
        {
            // With S as the only rule, a 10 × 10 hole would shrink to 9, below h_min 10; the step
            // records Default, no rules tried, and a single row.
            var shrink = new PerforationStep(Centred(10, 10), Limits, new List<ShapeRuleName> { ShapeRuleName.S }, CoolingSchedule.Linear, 0.4, 1, new Draw(0)).StepForwards(0, EfficiencyMode.Default, 3);
            Assert.Equal((ShapeRuleName.Default, 0, 1), (shrink.Rule, shrink.RulesTried.Count, shrink.NRows));
            // G on 80 × 80 holes is dropped in the same way, leaving the hole length at 80.
            var grow = new PerforationStep(Centred(80, 80), Limits, new List<ShapeRuleName> { ShapeRuleName.G }, CoolingSchedule.Linear, 0.4, 1, new Draw(0)).StepForwards(0, EfficiencyMode.Default, 3);
            Assert.Equal((ShapeRuleName.Default, 80.0), (grow.Rule, grow.HoleLength));
            var wideMargin = new Constraints(1, 10, 10, 100, 30, 10, 50, 10);
            // Under wideMargin, which differs from Limits only in its fifth argument (30), G is
            // accepted on 45 × 45 holes, giving a height of 49.5.
            grow = new PerforationStep(Centred(45, 45), wideMargin, new List<ShapeRuleName> { ShapeRuleName.G }, CoolingSchedule.Linear, 0.4, 1, new Draw(0)).StepForwards(0, EfficiencyMode.Default, 3);
            Assert.Equal((ShapeRuleName.G, 49.5), (grow.Rule, Math.Round(grow.HoleHeight, 6)));

            // Each pair applies one rule and then its opposite; the second step is expected to
            // record Default, and the first step's rule stays in history.
            foreach (var (last, next) in new[] { (ShapeRuleName.G, ShapeRuleName.S), (ShapeRuleName.S, ShapeRuleName.G) })
            {
                var geometry = Centred(30, 30);
                geometry.history.Add(0, new PerforationStep(geometry, Limits, new List<ShapeRuleName> { last }, CoolingSchedule.Linear, 0.4, 1, new Draw(0)).StepForwards(0, EfficiencyMode.Default, 3));
                var step = new PerforationStep(geometry, Limits, new List<ShapeRuleName> { next }, CoolingSchedule.Linear, 0.4, 1, new Draw(0)).StepForwards(1, EfficiencyMode.Default, 3);
                Assert.Equal((last, ShapeRuleName.Default), (geometry.history[0].Rule, step.Rule));
            }

            var rows = Plate(15, 15, 1, 2, new[] { 125.0 }, new[] { 37.5, 62.5 });
            var centres = rows.c_y;
            var (capacity, efficiency) = Geometry.PredictedValues(rows, EfficiencyMode.Default, 3);
            var rules = new List<ShapeRuleName> { ShapeRuleName.R };
            // The sixth argument is 0 here and Draw returns 0.5, and R on this two-row plate ends
            // rejected: the step names R but keeps the original capacity, efficiency and two rows.
            var rejected = new PerforationStep(rows, Limits, rules, CoolingSchedule.Linear, 0.4, 0, new Draw(0.5)).StepForwards(0, EfficiencyMode.Default, 3);
            Assert.Equal((ShapeRuleName.R, capacity, efficiency, 2), (rejected.Rule, rejected.PredictedCapacity, rejected.Efficiency, rejected.NRows));
            // The rejected rule is the only one tried.
            Assert.Equal(ShapeRuleName.R, Assert.Single(rejected.RulesTried));
            // After rejection, the plate's c_y is the very same array object as before the step.
            Assert.Same(centres, rows.c_y);
            // The caller's rules list is left as it was.
            Assert.Equal(ShapeRuleName.R, Assert.Single(rules));
        }
    }
}
