/*
 * Evaluates the token list in one left-to-right pass: numbers go on a value stack, and operators
 * wait on an operator stack until a looser operator, a closing bracket or the end of the list pops
 * them. Each pop applies the operator to the top values. A flag saying whether an operand is
 * expected next tells unary minus from subtraction and rejects misplaced tokens. Unary minus
 * becomes the internal operator "neg", which binds looser than ^, so "- 2 ^ 2" gives -4.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Alligator
{
    /// <summary>
    /// Evaluates the infix token list that SY_Prepare produces, by the shunting-yard method.
    /// Operators: + - * / % ^, brackets, and the binary function operators written for
    /// SQRT ("a r b": the a-th root of b), LOG10/LOG ("a g b": log to base a of b) and
    /// LN ("a l b": natural log of b). A formula that cannot be evaluated throws.
    /// </summary>
    public class ShuntingYardSimpleMath
    {
        /// <summary>
        /// Unary minus is kept under its own name so that Apply can tell it from the binary "-".
        /// </summary>
        private const string Negate = "neg";

        /// <summary>
        /// Higher numbers bind tighter, so the root, log and ln operators bind tighter than ^. Any
        /// token not listed gets -1, so Execute treats it as an operand.
        /// </summary>
        private static int Precedence(string op)
        {
            switch (op)
            {
                case "+": case "-": return 1;
                case "*": case "/": case "%": return 2;
                case Negate: return 3;
                case "^": return 4;
                case "r": case "g": case "l": return 5;
                default: return -1;
            }
        }

        /// <param name="tokens">numbers, operators and brackets, in infix order</param>
        /// <param name="context">not used</param>
        public double Execute(List<string> tokens, object context)
        {
            var output = new Stack<double>();
            var operators = new Stack<string>();
            // Starts true, so a leading "-" is unary and a leading binary operator throws.
            bool expectOperand = true;
            foreach (string token in tokens)
            {
                // Empty tokens are skipped, such as those left by splitting on repeated spaces.
                if (token.Length == 0) continue;
                if (token == "(")
                {
                    operators.Push(token);
                    expectOperand = true;
                }
                else if (token == ")")
                {
                    while (operators.Count > 0 && operators.Peek() != "(") Apply(output, operators.Pop());
                    if (operators.Count == 0) throw new FormatException("Unbalanced ')' in formula.");
                    operators.Pop();
                    // After a closing bracket an operator must follow, so "( 2 ) 3" throws at the
                    // 3.
                    expectOperand = false;
                }
                else if (expectOperand && token == "-")
                {
                    // Nothing is popped here, because a prefix operator applies to what follows it
                    // and not to what is already on the stacks.
                    operators.Push(Negate);
                }
                else if (Precedence(token) > 0)
                {
                    if (expectOperand) throw new FormatException("Operator '" + token + "' lacks its left operand.");
                    int p = Precedence(token);
                    // Pops tighter operators, and equal ones except for ^. That makes - and /
                    // left-associative ("10 - 4 - 3" gives 3) and ^ right-associative ("2 ^ 3 ^ 2"
                    // gives 2 ^ 9 = 512).
                    while (operators.Count > 0 && operators.Peek() != "(" &&
                           (Precedence(operators.Peek()) > p || (Precedence(operators.Peek()) == p && token != "^")))
                    {
                        Apply(output, operators.Pop());
                    }
                    operators.Push(token);
                    expectOperand = true;
                }
                else
                {
                    double value;
                    // Numbers are parsed with the thread's current culture, so the decimal
                    // separator follows that culture. Names such as "A" fail here and throw.
                    if (!expectOperand || !double.TryParse(token, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                        throw new FormatException("Unexpected token '" + token + "' in formula.");
                    output.Push(value);
                    expectOperand = false;
                }
            }
            while (operators.Count > 0)
            {
                string op = operators.Pop();
                if (op == "(") throw new FormatException("Unbalanced '(' in formula.");
                Apply(output, op);
            }
            // An empty list leaves 0 values. "( 1 ) ( 2 )" leaves 2 values, because an opening
            // bracket is accepted even where an operator is expected.
            if (output.Count != 1) throw new FormatException("Formula does not reduce to one value.");
            return output.Pop();
        }

        private static void Apply(Stack<double> output, string op)
        {
            if (op == Negate)
            {
                if (output.Count < 1) throw new FormatException("'-' lacks its operand.");
                output.Push(-output.Pop());
                return;
            }
            if (output.Count < 2) throw new FormatException("Operator '" + op + "' lacks an operand.");
            // The right operand is popped first, so for "10 - 4", a is 10 and b is 4.
            double b = output.Pop();
            double a = output.Pop();
            switch (op)
            {
                case "+": output.Push(a + b); break;
                case "-": output.Push(a - b); break;
                case "*": output.Push(a * b); break;
                // Double arithmetic applies, so dividing by zero gives infinity or NaN rather than
                // throwing.
                case "/": output.Push(a / b); break;
                case "%": output.Push(a % b); break;
                case "^": output.Push(Math.Pow(a, b)); break;
                // "3 r 27" gives 27 ^ (1 / 3) = 3. For "g", "2 g 8" gives ln 8 / ln 2 = 3. For
                // "l", the left operand is popped but ignored.
                case "r": output.Push(Math.Pow(b, 1.0 / a)); break;
                case "g": output.Push(Math.Log(b) / Math.Log(a)); break;
                case "l": output.Push(Math.Log(b)); break;
            }
        }
    }
}
