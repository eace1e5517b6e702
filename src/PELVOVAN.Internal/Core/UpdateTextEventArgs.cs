/*
 * Event argument carrying a name and a text string, both unset until they are assigned through
 * their plain properties.
 */
using System;
namespace PELVOVAN.Internal.Core
{
internal class UpdateTextEventArgs : EventArgs
{
    private String name;
    private String text;
    public UpdateTextEventArgs()
    {

    }

    public String Name
    {
        get { return this.name; }
        set { this.name = value; }
    }

    public String Text
    {
        get { return this.text; }
        set { this.text = value; }
    }
}
}
