// Stand-in for the devDept library's designer converter of default toolbar buttons
// (devDept.Velsadex.Converters); it converts as the base TypeConverter does.
using System.ComponentModel;

namespace devDept.Velsadex.Converters
{
    public class DefaultToolBarButtonConverter<T> : TypeConverter where T : DefaultToolBarButton
    {
    }
}
