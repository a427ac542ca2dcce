/*
 * Lists 7 curseForge members (values 0 to 6) followed by 19 forge members (7 to 25), numbered in
 * declaration order. For example, forge26_1 is 7, and inserting any member before the end shifts
 * every later value.
 */
namespace InteractiveGameClientWPF.Feature
{
	public enum MinecraftVersion
	{
		 curseForge26_1,
		 curseForge1_21,
		 curseForge1_20,
		 curseForge1_19,
		 curseForge1_18,
		 curseForge1_16_5,
		 curseForge1_16_1,
		 forge26_1,
		 forge1_21_9,
		 forge1_21_7,
		 forge1_21_6,
		 forge1_21_5,
		 forge1_21_3,
		 forge1_21,
		 forge1_20_6,
		 forge1_20_3,
		 forge1_20_2,
		 forge1_20_1,
		 forge1_20,
		 forge1_19_4,
		 forge1_19_3,
		 forge1_19,
		 forge1_19_0,
		 forge1_18,
		 forge1_16_5,
		 forge1_16_1
	}
}
