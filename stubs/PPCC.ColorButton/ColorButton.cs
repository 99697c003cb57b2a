// Stand-in for the PPCC.ColorButton control library (not served here): a plain Button.
namespace PPCC.ColorButton
{
    public class ColorButton : System.Windows.Forms.Button
    {
    }
}
