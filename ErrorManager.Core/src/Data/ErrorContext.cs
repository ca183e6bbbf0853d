/*
 * Holds the context reference and optional manufacturing order attached to a handled error, and
 * renders them as text for trace output.
 */
using System.Reflection;
using System.Text;
using CommonData.Interfaces;
using CommonException.Data;

namespace ErrorManager.Core.Data
{
	public class ErrorContext : IErrorContext
	{
		public ErrorContext(ContextReference contextReference)
		{
			ContextReference = contextReference;
		}

		public ErrorContext(ContextReference contextReference, IManufacturingOrder manufacturingOrder) : this(contextReference)
		{
			ManufacturingOrder = manufacturingOrder;
		}

		public ContextReference ContextReference { get; }
		public IManufacturingOrder ManufacturingOrder { get; }

		/// <summary>
		/// Reflects over public instance properties and skips null ones, so a context built without
		/// a manufacturing order prints only its reference. Sequences of reference-type items are
		/// joined inside brackets.
		/// </summary>
		public override string ToString()
		{
			var all = new StringBuilder("ErrorContext");

			foreach (var prop in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				var data = prop.GetValue(this);

				if (data != null)
					all.Append(data is IEnumerable<object> dataList ?
						$" - {prop.Name}: [{string.Join(", ", dataList)}]" :
						$" - {prop.Name}: {data}");
			}

			return all.ToString();
		}
	}
}
