using System.Collections.Generic;
using Essential.Core;

namespace Essential.Model.Trx
{
	/// <summary>
	/// A parsed control file (.ctl) or transformation file (.mtrx).
	/// </summary>
	public class TransformationFile : IModel
	{
		public TransformationFile()
		{
			Usings = new List<TrxUsing>();
			Namespaces = new List<TrxNamespace>();
		}

		public string FileName { get; set; }

		public List<TrxUsing> Usings { get; private set; }

		public List<TrxNamespace> Namespaces { get; private set; }
	}

	public class TrxUsing : ModelElement
	{
	}

	public class TrxNamespace : ModelElement
	{
		public TrxNamespace()
		{
			Transformations = new List<TransformationDef>();
		}

		public List<TransformationDef> Transformations { get; private set; }
	}

	public class TransformationDef : ModelElement
	{
		public TransformationDef()
		{
			FormalParams = new List<FormalParam>();
		}

		public List<FormalParam> FormalParams { get; private set; }
	}

	public class FormalParam : ModelElement
	{
		public string TypeName { get; set; }
	}

	public class Transformation : TransformationDef
	{
		public Block Body { get; set; }
	}

	public abstract class Statement : ModelElement
	{
	}

	public class Block : Statement
	{
		public Block()
		{
			Statements = new List<Statement>();
		}

		public List<Statement> Statements { get; private set; }
	}

	public class ForeachStatement : Statement
	{
		/// <summary>
		/// Name holds the loop variable.
		/// </summary>
		public Expression Collection { get; set; }

		public Block Body { get; set; }
	}

	public class IfStatement : Statement
	{
		public Expression Condition { get; set; }

		public Block Then { get; set; }

		public Block Else { get; set; }
	}

	public class FileStatement : Statement
	{
		public Expression Path { get; set; }

		public Expression Content { get; set; }
	}

	/// <summary>
	/// A local variable: its type name, Name, and the optional initial value.
	/// </summary>
	public class VariableStatement : Statement
	{
		public string TypeName { get; set; }

		public Expression Initializer { get; set; }
	}

	public class AssignStatement : Statement
	{
		public Expression Value { get; set; }
	}

	public class CallStatement : Statement
	{
		public CallExpression Call { get; set; }
	}

	public abstract class Expression : ModelElement
	{
	}

	/// <summary>
	/// A string, a number (decimal), true, false or null.
	/// </summary>
	public class LiteralExpression : Expression
	{
		public object Value { get; set; }
	}

	/// <summary>
	/// A name as written, qualified or not: a variable, an instance, or a variable's properties
	/// (c.Name).
	/// </summary>
	public class NameExpression : Expression
	{
	}

	/// <summary>
	/// Name holds the property read from the target.
	/// </summary>
	public class MemberExpression : Expression
	{
		public Expression Target { get; set; }
	}

	public class UnaryExpression : Expression
	{
		public string Operator { get; set; }

		public Expression Operand { get; set; }
	}

	public class BinaryExpression : Expression
	{
		public string Operator { get; set; }

		public Expression Left { get; set; }

		public Expression Right { get; set; }
	}

	/// <summary>
	/// Name holds the called transformation, template (Group.template) or Clone.
	/// </summary>
	public class CallExpression : Expression
	{
		public CallExpression()
		{
			Arguments = new List<Expression>();
		}

		public List<Expression> Arguments { get; private set; }
	}
}
