/*
 * Checks a formula calculator from the outside. It covers how the calculator learns its parameter
 * count (from lambda shorthand, from an explicit count, or from sample arguments), the values it
 * returns for sample inputs, running behind a remoting proxy in another application domain, and
 * that an incomplete formula is rejected with an ArgumentException.
 */
using System;
using System.Runtime.Remoting;
using torneTec.Common.Types.CVCalculator;
using Xunit;

namespace torneTec.Tests.Common
{
    public class CalculatorTests
    {
        /// <summary>
        /// Subclass whose ToString gives "m", so the typed-parameter test can see both the base
        /// type name and the object's own text in one result string.
        /// </summary>
        public class Measurement : HistoryObjectBase
        {
            public override string ToString()
            {
                return "m";
            }
        }

        [Fact]
        public void LambdaShorthandCountsItsParameters()
        {
            var calculator = new Calculator("lambda x, y: x * 10 + y");
            Assert.Equal(2, calculator.ParameterCount);
            // 4 * 10 + 2 gives 42; the arguments bind to x and y in the order they are listed in
            // the lambda.
            Assert.Equal(42, calculator.Calculate(new object[] { 4, 2 }));
            Assert.Equal(3, new Calculator("lambda x: x < 0 ? -x : x").Calculate(new object[] { -3 }));
        }

        [Fact]
        public void FormulaWithParameterCountTakesDynamicParameters()
        {
            var calculator = new Calculator("(a, b, c) => a + b + c", 3);
            Assert.Equal("xyz", calculator.Calculate(new object[] { "x", "y", "z" }));
            // The same calculator that joined strings adds numbers here: 1 + 2.5 + 3 yields the
            // double 6.5.
            Assert.Equal(6.5, calculator.Calculate(new object[] { 1, 2.5, 3 }));
        }

        [Fact]
        public void TypedParametersPassHistoryObjectsAsTheirClass()
        {
            // The sample arguments fix the parameter count at two. The result
            // "HistoryObjectBasem7" is the base type name, then the Measurement text "m", then 7.
            var calculator = new Calculator("(h, n) => h.GetType().BaseType.Name + h + n", new object[] { new Measurement(), 1 });
            Assert.Equal(2, calculator.ParameterCount);
            Assert.Equal("HistoryObjectBasem7", calculator.Calculate(new object[] { new Measurement(), 7 }));
        }

        [Fact]
        public void CalculatorInSeparateDomainEvaluates()
        {
            Calculator calculator = Calculator.CreateInSeparateDomain("lambda x: x * 2");
            Assert.True(RemotingServices.IsTransparentProxy(calculator));
            Assert.NotSame(AppDomain.CurrentDomain, Calculator.CalculatorAppDomain);
            Assert.Equal(42, calculator.Calculate(new object[] { 21 }));
        }

        [Fact]
        public void BrokenFormulaGivesArgumentException()
        {
            Assert.Throws<ArgumentException>(() => new Calculator("(a) => a +", 1));
        }
    }
}
