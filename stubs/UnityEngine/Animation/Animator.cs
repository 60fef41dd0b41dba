// Stand-in of Unity's engine API: UnityEngine.Animator and RuntimeAnimatorController; the animator keeps its controller and parameter values, nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	public sealed class Animator : Behaviour
	{
		readonly Dictionary<int, int> integers = new Dictionary<int, int>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		// Unity's parameter ids: a 32-bit CRC of the name.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
			}
			return (int)(crc ^ 0xFFFFFFFFu);
		}

		public void SetInteger(int id, int value)
		{
			integers[id] = value;
		}

		public void SetInteger(string name, int value)
		{
			SetInteger(StringToHash(name), value);
		}

		public int GetInteger(int id)
		{
			return integers.TryGetValue(id, out int v) ? v : 0;
		}

		public int GetInteger(string name)
		{
			return GetInteger(StringToHash(name));
		}
	}
}
