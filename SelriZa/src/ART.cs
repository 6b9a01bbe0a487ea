using System.Linq;

namespace SelriZa
{
    //the shapes of some flaws are so close to the other shape types that it could cause unwanted variation
    enum ART
    {
        /// <summary>
        /// Members are declared in this order, so their underlying values are 0 to 4.
        /// </summary>
        o, //origin
        xa, //horizontal distance of top left most cell from the leftmost edge
        ya, //vertical distance of top left most cell from the bottom edge
        xb, //horizontal distance of top left most cell from the right hand edge
        yb, //vertical distance of top left most cell form the top edge
        
    };
}
