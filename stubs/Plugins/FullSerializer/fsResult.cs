// Stand-in for FullSerializer's fsResult: the outcome of a (de)serialisation, success or a failure message.
using System;

namespace FullSerializer
{
	public struct fsResult
	{
		public static readonly fsResult Success = new fsResult(true, null);

		readonly bool m_Succeeded;
		readonly string m_Message;

		fsResult(bool succeeded, string message)
		{
			m_Succeeded = succeeded;
			m_Message = message;
		}

		public static fsResult Fail(string message)
		{
			return new fsResult(false, message);
		}

		public string FormattedMessages
		{
			get { return m_Message ?? string.Empty; }
		}

		/// <summary>
		/// Throws when the operation failed. (This stand-in reports no warnings.)
		/// </summary>
		public fsResult AssertSuccessWithoutWarnings()
		{
			if (!m_Succeeded)
			{
				throw new Exception(FormattedMessages);
			}
			return this;
		}
	}
}
