/*
 * The add-on products that carry their own licence key.
 */
namespace DorteRen.Database
{
    public class Products
    {
        public enum Product
        {
            EvALe,
            AssetControl,
            EXECRP,
            DBDR,
            DTS,
            SOFTSTOR,
            ISM,
            EPNP,
            RD,
            AC,
            DS
        }
    }
}
