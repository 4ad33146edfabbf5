using Elysium.ComponentLib;
using System;
using System.Linq;

namespace Solrevio.Model
{
    /// <summary>
    ///     対象CAD IDと、Elybatch での source_system_name の対応関係
    /// </summary>
    public static class CadId
    {
        /// <summary> ENF </summary>
        public const string Enf = "100";

        /// <summary> ACIS </summary>
        public const string Acis = "102";

        /// <summary> I-DEAS </summary>
        public const string Ideas = "103";

        /// <summary> Parasolid XT </summary>
        public const string Parasolid = "105";

        /// <summary> CATIA V4 </summary>
        public const string CatiaV4 = "106";

        /// <summary> CREO Elements/Direct Model </summary>
        public const string CreoElementsDirect = "112";

        /// <summary> NX (UG) </summary>
        public const string Nx = "114";

        /// <summary> CATIA V5 </summary>
        public const string CatiaV5 = "117";

        /// <summary> Creo Parametric </summary>
        public const string Creo = "104";

        /// <summary> SolidWorks </summary>
        public const string SolidWorks = "109";

        /// <summary> CADmeister </summary>
        public const string CadMeister = "121";

        /// <summary> 3D XVL </summary>
        public const string Xvl = "130";

        /// <summary> MDT </summary>
        public const string Mdt = "141";

        /// <summary> Inventor </summary>
        public const string Inventor = "142";

        /// <summary> Xcad </summary>
        public const string Xcad = "145";

        /// <summary> CFIO file </summary>
        public const string Cfio = "167";

        /// <summary> PDF </summary>
        public const string Pdf3D = "176";

        /// <summary> CATIA V5 Standalone </summary>
        public const string CatiaV5Sa = "170";

        /// <summary> Creo Parametric Standalone </summary>
        public const string CreoSa = "171";

        /// <summary> NX Standalone </summary>
        public const string NxSa = "172";

        /// <summary>
        ///     Step Bom
        /// </summary>
        public const string StepBom = "175";

        /// <summary> VPS </summary>
        public const string Vps = "177";

        /// <summary> STL </summary>
        public const string Stl = "181";

        /// <summary> JT format </summary>
        public const string Jt = "184";

        /// <summary> PLM XML </summary>
        public const string Plmxml = "194";

        /// <summary> P21 </summary>
        public const string Step = "198";

        /// <summary> IGES </summary>
        public const string Iges = "199";

        /// <summary> CATIA V5 Cf </summary>
        public const string CatiaV5Cf = "317";

        /// <summary> Creo Parametric Cf </summary>
        public const string CreoCf = "304";

        /// <summary>
        ///     修復機能のみを提供するCADのCAD IDかどうか判定する
        /// </summary>
        public static bool IsHealingOnly(string cadId)
        {
            // CADmeister is the only CAD treated as offering repair only.
            return cadId == CadMeister;
        }

        /// <summary>
        ///     Lib の spourceSystemクラスをCAD IDに変換する
        /// </summary>
        public static string SystemNameToCadId(SourceSystemName systemName)
        {
            // Null input gives null rather than an exception.
            if (systemName == null) { return null; }

            return SystemNameToCadId(systemName.Name);
        }
        /// <summary>
        ///     Elybatch の source_system_name値 をCAD IDに変換する
        /// </summary>
        public static string SystemNameToCadId(string name)
        {
            // The checks run in this order and the first match wins. Names that are not recognised
            // give null.
            if (SourceSystemName.IsProESourceSystemName(name)) { return Creo; }
            if (SourceSystemName.IsSolidWorksSourceSystemName(name)) { return SolidWorks; }
            if (SourceSystemName.IsNXSourceSystemName(name)) { return Nx; }
            if (SourceSystemName.IsCatiaV5SourceSystemName(name)) { return CatiaV5; }

            return null;
        }

        /// <summary>
        ///     CAD ID を Elybatch の source_system_name値 に変換する
        /// </summary>
        public static string CadIdToSystemName(string cadId, string cadVersion)
        {
            // Only NX, CATIA V5, Creo and SolidWorks map to a name. Any other CAD ID gives null.
            switch (cadId)
            {
                case Nx:
                    return "Unigraphics";
                case CatiaV5:
                    return "CATIAV5";
                case Creo:
                    // The version check is case-sensitive, so "Wildfire" written with a capital W
                    // still maps to "Creo Parametric".
                    if (cadVersion != null && cadVersion.Contains("wildfire")) { return "Wildfire"; }
                    return "Creo Parametric";
                case SolidWorks:
                    return "SolidWorks";
                default:
                    return null;
            }
        }
    }
}
