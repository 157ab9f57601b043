/*
 * Observable collection of LabelItem, so bound views see adds and removes.
 */
using System.Collections.ObjectModel;


namespace Cynotor.Vccb.Labels
{
    public class LabelList: ObservableCollection<LabelItem>

    {

    }
}
