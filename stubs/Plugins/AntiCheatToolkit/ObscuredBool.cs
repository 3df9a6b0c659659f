// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredBool: a plain bool wrapper (no memory obfuscation),
// converting to and from bool implicitly.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	[System.Serializable]
	public struct ObscuredBool : System.IEquatable<ObscuredBool>
	{
		private bool m_Value;

		private ObscuredBool(bool value)
		{
			m_Value = value;
		}

		public static implicit operator ObscuredBool(bool value)
		{
			return new ObscuredBool(value);
		}

		public static implicit operator bool(ObscuredBool value)
		{
			return value.m_Value;
		}

		public bool Equals(ObscuredBool other)
		{
			return m_Value == other.m_Value;
		}

		public override bool Equals(object obj)
		{
			return obj is ObscuredBool && Equals((ObscuredBool)obj);
		}

		public override int GetHashCode()
		{
			return m_Value.GetHashCode();
		}

		public override string ToString()
		{
			return m_Value.ToString();
		}
	}
}
