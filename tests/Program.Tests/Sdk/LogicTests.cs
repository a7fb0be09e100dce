/*
 * Tests two parts of the logic SDK. The first is condition groups evaluated against a run
 * manager's variables, joined with "and" or "or". The second is the loop helpers and how they
 * respond to `LogicFlow.Continue` and `LogicFlow.Break`. Conditions are built with `Abc` and
 * evaluated through `ToConditionBoolean`, which reads the variables loaded into the manager. The
 * loop tests check which items each body saw. They also check that any error other than break or
 * continue passes out of every loop type, and that the parallel loop wraps such errors.
 */
using System.Collections.Concurrent;
using ElviTor.Common;
using ElviTor.Component;
using ElviTor.Component.IComponents;
using ElviTor.Component.LogicComponent;
using ElviTor.Libs;
using Xunit;

namespace Program.Tests.Sdk
{
    public class LogicTests
    {
        /// <summary>
        /// Builds a condition of the form "operand A, operator B, operand C", with both operands
        /// using the same type. With "#", an operand is read as an expression over variables, such
        /// as `name` or the quoted literal `'ell'`. With "T", it is text that contains {{name}}
        /// placeholders.
        /// </summary>
        private static ABCCondition Abc(string a, string op, string c, string type = "#")
        {
            return new ABCCondition
            {
                A = new ACCondition { @object = new ObjectCondition { type = type, condition = a } },
                B = new BCondition { @operator = op },
                C = new ACCondition { @object = new ObjectCondition { type = type, condition = c } }
            };
        }

        [Fact]
        public void ConditionsJoinStringJavaScriptAndUnaryChecksOverTheRunVariables()
        {
            var manager = new BaseComponentRunManager { Logger = new ComponentLogger() };
            // "n" is loaded without a value and then set to 5, so `SetVar` has to be able to
            // assign to a variable that is already loaded.
            manager.Vars.LoadVars(new List<VarConfig>
            {
                new VarConfig { Name = "name", vType = "System.String", Value = "hello" },
                new VarConfig { Name = "blank", vType = "System.String", Value = "" },
                new VarConfig { Name = "n", vType = "System.Int32" }
            });
            manager.Vars.SetVar("n", 5);
            var id = new IdConfig();

            // Each of these checks is true for name="hello", blank="" and n=5. The "==''" checks
            // test only whether operand A is empty and are given an empty C.
            var all = new LogicCondition
            {
                logic = "and",
                conditions = new List<ABCCondition>
                {
                    Abc("name", "Contains", "'ell'"),
                    Abc("name", "!Contains", "'xyz'"),
                    Abc("name", "StartWith", "'he'"),
                    Abc("name", "!EndWith", "'he'"),
                    Abc("n", ">", "3"),
                    Abc("n", "==", "5"),
                    Abc("blank", "==''", ""),
                    Abc("{{name}}", "==", "hello", "T")
                }
            };
            Assert.True(all.ToConditionBoolean(manager, id));

            // n > 7 is false, so the group fails under "and" but still passes under "or" because
            // the other checks are true.
            all.conditions.Add(Abc("n", ">", "7"));
            Assert.False(all.ToConditionBoolean(manager, id));
            all.logic = "or";
            Assert.True(all.ToConditionBoolean(manager, id));
            var none = new LogicCondition { logic = "or", conditions = { Abc("name", "==''", ""), Abc("name", "EndWith", "'he'") } };
            Assert.False(none.ToConditionBoolean(manager, id));

            // An expression that cannot be parsed gives a plain Exception whose message starts
            // with "Condition error".
            var broken = new LogicCondition { logic = "and", conditions = { Abc("n +* ", ">", "1") } };
            var ex = Assert.Throws<Exception>(() => broken.ToConditionBoolean(manager, id));
            Assert.StartsWith("Condition error", ex.Message);
        }

        [Fact]
        public void LoopsRunBreakAndContinueAndTheParallelLoopUsesTwoWorkers()
        {
            var seen = new List<int>();
            // Steps by 2 from 0 while below 10. At 2, Continue skips the rest of the body, and at
            // 6, Break ends the loop, so only 0 and 4 are added.
            new LogicFor(0).While(i => i < 10).Cycle(i => i + 2).Do(i =>
            {
                if (i == 2) LogicFlow.Continue();
                if (i == 6) LogicFlow.Break();
                seen.Add(i);
            });
            Assert.Equal(new[] { 0, 4 }, seen);

            int count = 0;
            // The condition is checked before each run, so a false condition means no runs.
            // `DoFirst` makes the body run once before the first check.
            new LogicWhile().While(() => count < 3).Do(() => count++);
            Assert.Equal(3, count);
            int plain = 0;
            new LogicWhile().While(() => false).Do(() => plain++);
            Assert.Equal(0, plain);
            var doFirst = new LogicWhile().While(() => false);
            doFirst.DoFirst();
            doFirst.Do(() => plain++);
            Assert.Equal(1, plain);

            var items = new List<object>();
            // Continue and Break behave as in LogicFor, so item 2 is skipped and item 4 ends the
            // loop, leaving 1 and 3.
            new LogicForEach(new[] { 1, 2, 3, 4, 5 }).DoEach(item =>
            {
                if ((int)item == 2) LogicFlow.Continue();
                if ((int)item == 4) LogicFlow.Break();
                items.Add(item);
            });
            Assert.Equal(new object[] { 1, 3 }, items);

            // The first two items meet at a barrier, which only two workers running at once can pass.
            var done = new ConcurrentBag<int>();
            using var barrier = new Barrier(2);
            int started = 0;
            bool met = true;
            // Only the first two items counted by `started` wait at the barrier. If fewer than two
            // workers ran at once, SignalAndWait would time out after 5 seconds and clear `met`.
            new LogicParallelForEach(new object[] { 1, 2, 3, 4, 5, 6 }, 2).DoEach(item =>
            {
                if (Interlocked.Increment(ref started) <= 2 && !barrier.SignalAndWait(TimeSpan.FromSeconds(5)))
                {
                    met = false;
                }
                done.Add((int)item);
            });
            Assert.True(met);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, done.OrderBy(x => x));
        }

        [Fact]
        public void LoopsEndOnBreakWithoutAConditionAndPassOtherErrorsOn()
        {
            int runs = 0;
            // With no While or Cycle, the loop runs until Break. Five runs up to i == 4 show that
            // the counter rises by one from 0.
            new LogicFor(0).Do(i =>
            {
                runs++;
                if (i == 4) LogicFlow.Break();
            });
            Assert.Equal(5, runs);
            var loose = new LogicWhile();
            // `runs` continues from 5, so this loop without a condition runs three times before
            // Break at 8.
            loose.Do(() =>
            {
                if (++runs == 8) LogicFlow.Break();
            });
            Assert.Equal(8, runs);

            // Errors other than break or continue come out unchanged from the sequential loops.
            Assert.Throws<InvalidOperationException>(() => new LogicFor(0).While(i => i < 3).Do(i => throw new InvalidOperationException()));
            Assert.Throws<InvalidOperationException>(() => new LogicWhile().Do(() => throw new InvalidOperationException()));
            Assert.Throws<InvalidOperationException>(() => new LogicForEach(new[] { 1 }).DoEach(i => throw new InvalidOperationException()));
            // The parallel loop instead wraps the body's exception in an AggregateException.
            var parallel = Assert.Throws<AggregateException>(() => new LogicParallelForEach(new object[] { 1, 2 }, 2).DoEach(i => throw new InvalidOperationException()));
            Assert.IsType<InvalidOperationException>(parallel.InnerExceptions[0]);
        }
    }
}
