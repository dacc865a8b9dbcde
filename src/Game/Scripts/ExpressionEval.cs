/*
 * Evaluates an infix arithmetic, comparison and logical expression string to a float, with
 * comparisons and logical operators giving 1 or 0. Eval first rewrites two-character operators as
 * single characters. getTokens then splits the text at operator characters, and a two-stack loop
 * applies operators in getPrecedence order. Parenthesised groups are cut out as text by
 * getSubExpression and evaluated by a recursive Eval call, whose result becomes one operand.
 */
using System;
using System.Text;
using System.Collections.Generic;

public class ExpressionEval
{
	// Operator Remap
	// this is required as some operators need more than one char.
	private Dictionary<string, string> _operatorRemap = new Dictionary<string, string>()
	{
		{ "<=", "'" },
		{ ">=", "#" },
		{ "&&", "&" },
		{ "||", "|" },
		{ "==", "=" },
		{ "!=", "!"}
	};

	// Operator list must match the order of the operator functions.
	private string[] _operators = { "-", "+", "/", "*", "^", "%", "<", ">", "=", "!", "'", "#", "&", "|", "(", ")" };
	// Operator functions
	private Func<float, float, float>[] _operations = {
		(a1, a2) => a1 - a2,
		(a1, a2) => a1 + a2,
		(a1, a2) => a1 / a2,
		(a1, a2) => a1 * a2,
		(a1, a2) => UnityEngine.Mathf.Pow(a1, a2),
		(a1, a2) => a1 % a2,
		(a1, a2) => (a1 < a2 ? 1f : 0f),
		(a1, a2) => (a1 > a2 ? 1f : 0f),
		(a1, a2) => (a1 == a2 ? 1f : 0f),
		(a1, a2) => (a1 != a2 ? 1f : 0f),
		(a1, a2) => (a1 <= a2 ? 1f : 0f),
		(a1, a2) => (a1 >= a2 ? 1f : 0f),
		(a1, a2) => (a1 == 1f && a2 == 1f ? 1f : 0f),
		(a1, a2) => (a1 == 1f || a2 == 1f ? 1f : 0f),
		null,
		null };

	public float Eval(string expression)
	{
		// replace two char operators
		StringBuilder sb = new StringBuilder();
		// Spaces are dropped and one space is appended because the loop below stops one character
		// early to read pairs; the pad lets the real last character be copied, e.g. "a<=b" becomes
		// "a<=b " and then "a'b".
		expression = expression.Replace(" ", string.Empty) + " ";
		char[] temp = expression.ToCharArray();
		for (int i = 0; i < temp.Length - 1; i++)
		{
			string next2chars = string.Empty + temp[i] + temp[i + 1];
			if (_operatorRemap.ContainsKey(next2chars))
			{
				sb.Append(_operatorRemap[next2chars]);
				i++;
			}
			else
			{
				sb.Append(temp[i]);
			}
		}
		expression = sb.ToString();

		List<string> tokens = getTokens(expression);

		Stack<float> operandStack = new Stack<float>();
		Stack<string> operatorStack = new Stack<string>();
		int tokenIndex = 0;

		while (tokenIndex < tokens.Count)
		{
			string token = tokens[tokenIndex];

			if (token == "(")
			{
				// The group is evaluated on its own and tokenIndex is left just past the matching
				// ")", so "(1+2)*3" pushes 3 and continues at "*".
				string subExpr = getSubExpression(tokens, ref tokenIndex);
				operandStack.Push(Eval(subExpr));
				continue;
			}

			if (token == ")")
			{
				throw new ArgumentException("Mis-matched parentheses in expression");
			}

			// Unary minus applies to the following operand
			if (token == "-" && (tokenIndex == 0 || (System.Array.IndexOf(_operators, tokens[tokenIndex - 1]) >= 0 && tokens[tokenIndex - 1] != ")")))
			{
				// A "-" at the start or right after another operator is a sign, not subtraction:
				// "3*-2" tokenizes as 3, *, -, 2 and -2 is pushed as one operand.
				tokenIndex++;
				if (tokenIndex < tokens.Count && tokens[tokenIndex] == "(")
				{
					operandStack.Push(-Eval(getSubExpression(tokens, ref tokenIndex)));
				}
				else
				{
					operandStack.Push(-float.Parse(tokens[tokenIndex]));
					tokenIndex++;
				}
				continue;
			}

			// If this is an operator  
			if (System.Array.IndexOf(_operators, token) >= 0)
			{
				// Pops while the stacked operator binds at least as tightly, so equal precedence
				// runs left to right: "8-3-2" applies 8-3 first and yields 3.
				while (operatorStack.Count > 0 && getPrecedence(token) <= getPrecedence(operatorStack.Peek()))
				{
					string op = operatorStack.Pop();
					float arg2 = operandStack.Pop();
					float arg1 = operandStack.Pop();
					operandStack.Push(_operations[System.Array.IndexOf(_operators, op)](arg1, arg2));
				}

				// Push current operator on token stack  
				operatorStack.Push(token);
			}
			else
			{
				operandStack.Push(float.Parse(token));
			}
			tokenIndex++;
		}

		// Because of the popping rule above, each stacked operator binds tighter than the one
		// beneath it, so the rest can be applied top-down.
		while (operatorStack.Count > 0)
		{
			string op = operatorStack.Pop();
			float arg2 = operandStack.Pop();
			float arg1 = operandStack.Pop();
			operandStack.Push(_operations[System.Array.IndexOf(_operators, op)](arg1, arg2));
		}

		return operandStack.Pop();
	}

	private int getPrecedence(string op)
	{
		switch (op)
		{
			case "|": return 1;
			case "&": return 2;
			case "<": case ">": case "=": case "!": case "'": case "#": return 3;
			case "+": case "-": return 4;
			case "*": case "/": case "%": return 5;
			case "^": return 6;
			default: return 0;
		}
	}

	/// <summary>
	/// Called with index on a "(" token. Nesting is counted so inner pairs are kept, and the group
	/// is returned as text without its outer pair, e.g. "(1+(2))" gives "1+(2)". Throws if the
	/// tokens end first.
	/// </summary>
	private string getSubExpression(List<string> tokens, ref int index)
	{
		StringBuilder sb = new StringBuilder();
		int parenlevels = 1;
		index++;

		while (index < tokens.Count && parenlevels > 0)
		{
			string token = tokens[index];

			if (tokens[index] == "(")
			{
				parenlevels++;
			}

			if (tokens[index] == ")")
			{
				parenlevels--;
			}

			if (parenlevels > 0)
			{
				sb.Append(token);
			}
			index++;
		}

		if (parenlevels > 0)
		{
			throw new ArgumentException("Mis-matched parentheses in expression");
		}

		return sb.ToString();
	}

	/// <summary>
	/// Each operator character becomes its own token and the characters between them are joined, so
	/// "12+3.5" gives "12", "+", "3.5".
	/// </summary>
	private List<string> getTokens(string expression)
	{
		List<string> tokens = new List<string>();
		StringBuilder sb = new StringBuilder();

		string noSpaceExpr = expression.Replace(" ", string.Empty);
		for (int index = 0; index < noSpaceExpr.Length; index++)
		{
			char c = noSpaceExpr[index];
			string cs = c.ToString();
			if (Array.FindIndex(_operators, x => x == cs) >= 0)
			{
				if (sb.Length > 0)
				{
					tokens.Add(sb.ToString());
					sb.Length = 0;
				}
				tokens.Add(cs);
			}
			else
			{
				sb.Append(c);
			}
		}

		if (sb.Length > 0)
		{
			tokens.Add(sb.ToString());
		}

		return tokens;
	}
}
