/*
 * Looks up a fixed item price from semicolon-separated tables, which are split the first time a
 * price is requested. CheckPrice chooses the table from the item type and parses the entry at
 * itemId.
 */
using UnityEngine;

public class PriceChecker : MonoBehaviour {

    static string pricesWeapons = "0;2;5;7;10;15;15;25;25;50;25;25;25;0;0;0;0;0;0;0;0;5;7;10;15;7;15;25;25;50;0;7;10;7;25;10;25;25;50;15;15";
    static string pricesPlayerModel = "0;0;10;10;7;10;15;15;7;10;15;15";
    static string pricesSuppotDrone = "0;5;5;5;10;10;15;20;20;15;25;25;20;15;15;7";
    static string pricesMaterial = "0;10;10;10;10;10;10;10;10;10;10;10;10;10;10;10;10;10;10;10;10;25;25;25;25;25;50;50;50;50;50;50;50;50;50;50;50";

    static string[] pricesWeaponsArr;
    static string[] pricesPlayerModelArr;
    static string[] pricesSuppotDroneArr;
    static string[] pricesMaterialArr;

    static bool initialized;

    static void Initialize () {
		char splitChar = ';';
		pricesWeaponsArr = pricesWeapons.Split (splitChar);
		pricesPlayerModelArr = pricesPlayerModel.Split (splitChar);
		pricesSuppotDroneArr = pricesSuppotDrone.Split (splitChar);
		pricesMaterialArr = pricesMaterial.Split (splitChar);
		initialized = true;
	}

	public static int CheckPrice (ArmoryManager.ItemType itemType, int itemId, int price) {
        if (!initialized) { Initialize(); }
		// Primary, Secondary and Special share the weapon table. For example, itemId 4 reads "10"
		// and returns 10. Any type not matched here or below uses the material table. An itemId
		// past the end of a table throws IndexOutOfRangeException.
		if (itemType == ArmoryManager.ItemType.Primary || itemType == ArmoryManager.ItemType.Secondary || itemType == ArmoryManager.ItemType.Special) { //primary, secondary, special weapons
			return int.Parse (pricesWeaponsArr [itemId]);
		} else if (itemType == ArmoryManager.ItemType.PlayerModel) { //model
			return int.Parse(pricesPlayerModelArr[itemId]);
		} else if (itemType == ArmoryManager.ItemType.SuppotDrone) {
			return int.Parse(pricesSuppotDroneArr[itemId]);
		} else { //material
			return int.Parse(pricesMaterialArr[itemId]);
		}
	}

}
