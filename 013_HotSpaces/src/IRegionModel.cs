/*
 * Contract each region shape model meets: an ID, assigned labels, a position and XML loading.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace HotSpaces
{
    public interface IRegionModel
    {
        string ID {get;}

        List<LabelModel> LabelModels { get; }

        System.Windows.Point Position { get; }

        bool Deserialize(XElement root);
    }
}
