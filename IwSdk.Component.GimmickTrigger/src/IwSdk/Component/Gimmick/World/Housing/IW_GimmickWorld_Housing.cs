/*
 * Declares seven subclasses of IW_HousingInteriorBase. None of them adds members, so all behavior
 * comes from the base class; code can only tell the kinds apart by their distinct types.
 */
namespace IwSdk.Component.Gimmick.World.Housing
{
    public class IW_HousingInterior_Carpet : IW_HousingInteriorBase
    {
        //--------------------------------------------------------------
    }

    public class IW_HousingInterior_Floor : IW_HousingInteriorBase
    {
        //--------------------------------------------------------------
    }

    public class IW_HousingInterior_Hang : IW_HousingInteriorBase
    {
        //--------------------------------------------------------------
    }

    public class IW_HousingInterior_Standard : IW_HousingInteriorBase
    {
        //--------------------------------------------------------------
    }

    public class IW_HousingInterior_Table : IW_HousingInteriorBase
    {
        //--------------------------------------------------------------
    }

    public class IW_HousingInterior_TableTop : IW_HousingInteriorBase
    {
        //--------------------------------------------------------------
    }

    public class IW_HousingInterior_Wall : IW_HousingInteriorBase
    {
        //--------------------------------------------------------------
    }
}
