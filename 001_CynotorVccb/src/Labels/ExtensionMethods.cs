/*
 * Maps a LabelInfo message to a LabelItem, unwrapping the three numeric fields through .Value and
 * copying the description.
 */
using static Messages.UserAccountMessage;

namespace Cynotor.Vccb.Labels
{
	public static class ExtensionMethods
	{
		public static LabelItem Convert( this LabelInfo labelinfo )
		{

			return new LabelItem
			{
				Product = labelinfo.m_uiProduct.Value,
				Brand = labelinfo.m_uiBrand.Value,
				WxxProduct = labelinfo.m_uiWxxProduct.Value,
				Description = labelinfo.m_sDescription
			};   

		}
	}
}
