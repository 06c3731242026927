/*
 * Builds the shop's product lists from one localized text resource. SetProductScript splits the
 * text into product records, parses each into a ProductCore and appends it to one of four
 * ShopProductScript lists, picked by the record's category. The array passed in therefore needs at
 * least four entries, each with a non-null productList.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
// ReSharper disable once CheckNamespace
public class ShopProductScript : MonoBehaviour {
	[Serializable]
	public class ProductCore {
		[SerializeField]//产品id
		internal string productId = "000";
		[SerializeField]//产品信息标题
		internal string productInfoTitle;
		[SerializeField]//产品3d图片
		internal int spriteIndex;
		[SerializeField]//产品信息
		internal string productInfo;
		[SerializeField]//新商品标签
		internal bool newTag;
		[SerializeField]//item3d图片路径
		internal string[] itemBgPaths = new string[0];
		[SerializeField]//item点击后变化的3d图片路径
		internal string[] itemPreviewPaths = new string[0];
		[SerializeField]//item信息
		internal string[] itemInfos = new string[0];
		internal string promotions;
		private static Dictionary<string,int> hz;
		/// <summary>
		/// Returns (214,133) unless the id matches a case. For example, "003" gives (286,175) and
		/// "0032" gives (184,133).
		/// </summary>
		internal Vector2 getPromotionsPosition(){
		    Vector2 vector2 = new Vector2(214,133);
		    switch (productId)
		    {
		        case "00":vector2 =new Vector2(286,175);break;
		        case "000":vector2 =new Vector2(286,175);break;
		        case "001":vector2 =new Vector2(286,175);break;
		        case "002":vector2 =new Vector2(286,175);break;
		        case "003":vector2 =new Vector2(286,175);break;
		        case "004":vector2 =new Vector2(286,175);break;
		        case "0010":vector2 =new Vector2(184,133);break;
		        case "0032":vector2 =new Vector2(184,133);break;
		    }
		    return vector2;
		}
	}
	public List<ProductCore> productList;
	internal static void  SetProductScript(ShopProductScript[] groupProductScript) {
		var recordByString = MultilingualText.GetTextWithMl("Text/productInfoList");
		// Records are separated by a line holding only "--++--".
		var thingArray = recordByString.Split(new[]{"\n--++--\n"}, StringSplitOptions.None);
		for (int i = 0; i < thingArray.Length; i++) {
			// The first five lines of a record are category, title, id, sprite index and new flag.
			// The int.Parse and Boolean.Parse calls throw on malformed values.
			var infoArray = thingArray[i].Split('\n');
			var productCore = new ProductCore();
			int tableIndex;
			// Any category other than the three listed goes to list 3.
			switch (infoArray[0])
			{
				case "goods":tableIndex = 0; break;
				case "themes":tableIndex = 1; break;
				case "collection":tableIndex = 2; break;
				default: tableIndex = 3; break;
			}
			// The core is added before its fields are set. If parsing then throws, a partly filled
			// entry stays in the list.
			groupProductScript[tableIndex].productList.Add(productCore);
			productCore.productInfoTitle = infoArray[1];//标题
			productCore.productId = infoArray[2];//商品id
			productCore.spriteIndex = int.Parse(infoArray[3]);//模型贴图资源索引
			productCore.newTag = Boolean.Parse(infoArray[4]);//新商品标记
			// Sections are split on "~~~~" lines. Section 1 is the product info, so a record
			// without that separator throws here.
			var thingsArray = thingArray[i].Split(new[]{"\n~~~~\n"}, StringSplitOptions.None);
			productCore.productInfo = thingsArray[1];

			if (productCore.productId.StartsWith("entity_mikuCode"))//更改砂粒码数量
			{
				//https://docs.unity.cn/cn/2020.3/ScriptReference/PlayerPrefs.GetString.html
				string str = PlayerPrefs.GetString("RewardMikuCode");//获取砂粒码数量
				// An empty or missing saved value appends the fixed fallback text instead.
				if (!String.IsNullOrEmpty(str))
				{
					productCore.productInfo += str;
				}
				else
				{
					productCore.productInfo += "还未游玩《月西江》快去玩！";
				}
			}
			
			// Item arrays are set only when there are five or more sections. With fewer, they keep
			// their empty defaults.
			if (thingsArray.Length > 4) {
				productCore.itemBgPaths = thingsArray[2].Split('\n');
				productCore.itemPreviewPaths = thingsArray[3].Split('\n');
				// Item infos are separated by "===" lines.
				productCore.itemInfos = thingsArray[4].Split(new[]{"\n===\n"}, StringSplitOptions.None);
			}
		}
	}
}
