// Replacement for mXparser (org.mariuszgromada.math.mxparser, the math expression parser; no registry serves it), with
// only the members the code calls: Expression(text, elements), checkSyntax() and calculate(), and PrimitiveElement.
// Parsing and evaluation are handed on to NCalc. As in mXparser, the power operator is "^", calculate() gives NaN
// when the expression can't be evaluated, and a name that is neither a function nor a given element fails the syntax
// check.
using System;
using System.Linq;
using NCalc;

namespace org.mariuszgromada.math.mxparser
{
    /// <summary>
    /// An element (argument, constant, function) given to an expression.
    /// </summary>
    public class PrimitiveElement
    {
    }

    /// <summary>
    /// A math expression in text.
    /// </summary>
    public class Expression
    {
        private readonly string expressionString;

        public Expression(string expressionString, params PrimitiveElement[] elements)
        {
            this.expressionString = expressionString ?? "";
        }

        private NCalc.Expression Build()
        {
            // "^" is power in mXparser; NCalc writes it "**"
            return new NCalc.Expression(expressionString.Replace("^", "**"), ExpressionOptions.IgnoreCaseAtBuiltInFunctions);
        }

        /// <summary>
        /// True when the expression parses and names no unknown argument.
        /// </summary>
        public bool checkSyntax()
        {
            var expression = Build();
            if (expression.HasErrors())
            {
                return false;
            }

            return !expression.GetParameterNames().Any();
        }

        /// <summary>
        /// The value of the expression, NaN when it can't be evaluated.
        /// </summary>
        public double calculate()
        {
            if (!checkSyntax())
            {
                return double.NaN;
            }

            try
            {
                return Convert.ToDouble(Build().Evaluate());
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }
    }
}
