using BlockTypes.Builtin;
using UnityEngine;
using UnityEngine.UI;
using Welremex;

namespace ColonySurvival.Client.UI.Ingame
{
	/// <summary>
	/// The colony figures shown in first person: beds, colonists, laborers, days of food in the
	/// stockpile and the stockpiled ammunition. The server sends the counts; food and ammunition
	/// are taken from each stockpile update.
	/// </summary>
	public class FirstPersonData : MonoBehaviour
	{
		private static int bedCount;
		private static int colonistCount;
		private static int laborerCount;
		private static float foodUsagePerDay;
		private static bool inSiegeMode;
		private static float foodCount;
		private static int ammoCount;
		private static bool isDirty = true;

		[SerializeField]
		private Text dataText;

		/// <summary>S->C DataBedCount: s32.</summary>
		public static void ReceiveBedCount(ByteReader reader)
		{
			bedCount = reader.ReadS32();
			isDirty = true;
		}

		/// <summary>S->C DataColonistCount: s32.</summary>
		public static void ReceiveColonistCount(ByteReader reader)
		{
			colonistCount = reader.ReadS32();
			isDirty = true;
		}

		/// <summary>S->C DataLaborerCount: s32.</summary>
		public static void ReceiveLaborerCount(ByteReader reader)
		{
			laborerCount = reader.ReadS32();
			isDirty = true;
		}

		/// <summary>S->C DataFoodUsage: f32 food used per day, bool in siege mode.</summary>
		public static void ReceiveFoodUsage(ByteReader reader)
		{
			foodUsagePerDay = reader.ReadF32();
			inSiegeMode = reader.ReadBool();
			isDirty = true;
		}

		/// <summary>
		/// Total nutritional value in the stockpile.
		/// </summary>
		public static void SetFoodCount(float food)
		{
			foodCount = food;
			isDirty = true;
		}

		public static void RefreshAmmoCount()
		{
			ammoCount = Stockpile.GetAmount(BuiltinBlocks.SlingBullet) + Stockpile.GetAmount(BuiltinBlocks.BronzeArrow)
				+ Stockpile.GetAmount(BuiltinBlocks.CrossbowBolt) + Stockpile.GetAmount(BuiltinBlocks.LeadBullet);
			isDirty = true;
		}

		void Update()
		{
			if (!isDirty)
			{
				return;
			}
			isDirty = false;
			float foodDays = foodUsagePerDay > 0f ? foodCount / foodUsagePerDay : 0f;
			dataText.text = string.Format("Colonists: {0}\nLaborers: {1}\nBeds: {2}\nFood: {3:0.0} days{4}\nAmmo: {5}",
				colonistCount, laborerCount, bedCount, foodDays, inSiegeMode ? " (siege)" : string.Empty, ammoCount);
		}
	}
}
