using System.Windows.Controls;

namespace Oblatix.CyveTor.Client.Main.Views
{
    /// <summary>
    /// The base of the client's views; a view shows the model it is given as its data context.
    /// </summary>
    public class ViewControl : UserControl
    {
    }
}
