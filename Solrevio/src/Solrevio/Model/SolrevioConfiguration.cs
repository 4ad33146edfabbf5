/*
 * Answers lookups over two loaded configurations: the service list of ConfigSetting (service IDs,
 * CAD IDs, writer flags, component paths, parameter sections) and the language-dependent
 * ControllerSetting (CAD list with extensions, components). Service lookups scan the list in order
 * and take the first match. File-based lookups map an extension or a trailing version number to
 * CAD IDs. Installation checks combine the module directory with each condition's component path
 * and test the disk. ControllerSetting is null when its file fails to load, and members reading it
 * then throw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Solrevio.Model.AdcSetting;
using Solrevio.Model.SolrevioConfigSetting;

namespace Solrevio.Model
{
    /// <summary>
    ///     Install.xml と ngx_conf.xml と ngx_option_ja.json から読み込んだ情報をまとめて扱うクラス
    /// </summary>
    public class SolrevioConfiguration
    {
        public const string ConfigKeywordLegacyMode = "Legacy_Mode";

        public SolrevioConfiguration(ConfigSetting configSetting)
        {
            ConfigSetting = configSetting;
            // The ADC file language follows ConfigSetting.ApplicationLang; a null result from
            // Deserialize is stored as it is.
            ControllerSetting = ControllerSetting.Deserialize(ConfigSetting.ApplicationLang);
        }

        /// <summary>
        ///     ADC の設定情報
        /// </summary>
        public ControllerSetting ControllerSetting { get; set; }

        /// <summary>
        ///     SOLREVIO の設定情報
        /// </summary>
        public ConfigSetting ConfigSetting { get; set; }

        /// <summary>
        ///     SOLREVIO の設定XMLパス
        /// </summary>
        public string SolrevioConfigSettingXmlPath => ConfigSetting.SolrevioConfigSettingXmlPath;

        /// <summary>
        ///     対象CADの書込み用モジュールをCAD IDから取得する
        /// </summary>
        public string FindWriterServiceByCadId(string cadId)
        {
            return FindAdapterServiceByCadId(true, cadId);
        }

        /// <summary>
        ///     対象CADの読み込み用モジュールをCAD IDから取得する
        /// </summary>
        public string FindReaderServiceByCadId(string cadId)
        {
            return FindAdapterServiceByCadId(false, cadId);
        }

        /// <summary>
        ///    CAD ID からスタンドアロン版の CAD ID を取得する
        /// </summary>
        public string FindStandaloneCadId(string cadId)
        {
            // Only three IDs have a standalone form: 117 gives 170, 114 gives 172, 104 gives 171;
            // every other ID gives null.
            if (cadId == CadId.CatiaV5)
                return CadId.CatiaV5Sa;
            else if (cadId == CadId.Nx)
                return CadId.NxSa;
            else if (cadId == CadId.Creo)
                return CadId.CreoSa;
            else
                return null;
        }

        /// <summary>
        ///     サービスIDからCAD IDを推測する
        /// </summary>
        public string GuessCadIdByServiceId(string serviceId)
        {
            // Compares ComponentType.ComponentName with the service ID and returns the Key of the
            // first hit in file order.
            foreach (Component component in ControllerSetting.ComponentList.Components)
            {
                foreach (ComponentType componentType in component.TypeList.Types)
                {
                    if (componentType.ComponentName == serviceId)
                        return componentType.Key;
                }
            }

            return null;
        }

        /// <summary>
        ///     ファイル名と拡張子からCADを推測する（標準モード）
        /// </summary>
        public string GuessCadIdByFile(string filePath)
        {
            // The extension check ignores case, as in GuessCadIdListByFile, but returns the first
            // CAD listed for it, whereas GuessCadIdListByFile collects every match.
            var extension = Path.GetExtension(filePath);
            foreach (var item in ControllerSetting.CadList.Items)
            {
                foreach (var ext in item.Ext.Split(','))
                {
                    if (("." + ext).Equals(extension, StringComparison.OrdinalIgnoreCase))
                    {
                        return item.Id;
                    }
                }
            }

            // ファイル名に拡張子がない場合でもCreoの可能性があるので確認
            var fileName = Path.GetFileName(filePath);
            // Any name ending in digits counts, e.g. model.prt.3 (extension .3) or part12 without
            // an extension.
            if (fileName != null && Regex.IsMatch(fileName, "\\d+$"))
            {
                return CadId.Creo;
            }

            return null;
        }

        /// <summary>
        ///     ファイル名と拡張子から候補となるCADリストを返す（標準モード）
        /// </summary>
        public List<string> GuessCadIdListByFile(string filePath)
        {
            // Result order is CAD list matches in file order, then Creo and Creo standalone, then
            // ENF; the same ID can appear twice, e.g. when the CAD list itself maps prt to 104.
            List<string> cadidList = new List<string>();
            var extension = Path.GetExtension(filePath);
            if (extension != null)
            {
                foreach (var item in ControllerSetting.CadList.Items)
                {
                    foreach (var ext in item.Ext.Split(','))
                    {
                        if (("." + ext).Equals(extension, StringComparison.OrdinalIgnoreCase))
                        {
                            cadidList.Add(item.Id);
                        }
                    }
                }
            }

            var fileName = Path.GetFileName(filePath);
            if (fileName != null)
            {
                // Here the trailing number needs a dot: part.prt.2 qualifies and part12 does not,
                // while .prt and .asm qualify in any case.
                if (Regex.IsMatch(fileName, "\\.\\d+$") || Path.GetExtension(fileName).ToLower() == ".prt" || Path.GetExtension(fileName).ToLower() == ".asm")
                {
                    cadidList.Add(CadId.Creo);
                    cadidList.Add(CadId.CreoSa);
                }

                // Case-sensitive prefix test, e.g. extension .enf_abc adds 100.
                if (extension != null && extension.StartsWith(".enf_"))
                {
                    cadidList.Add(CadId.Enf);
                }
            }

            return cadidList;
        }

        /// <summary>
        ///     アダプターモジュールがインストールされているか
        /// </summary>
        public bool IsAdapterComponentInstalled(string moduleDirectory, string cadId, string cadVersion)
        {
            return IsAdapterComponentInstalledImpl(moduleDirectory, cadId, cadVersion, false);
        }

        /// <summary>
        ///     書込みモジュールがインストールされているか
        /// </summary>
        public bool IsWriterAdapterComponentInstalled(string moduleDirectory, string cadId, string cadVersion)
        {
            return IsAdapterComponentInstalledImpl(moduleDirectory, cadId, cadVersion, true);
        }

        /// <summary>
        ///     アダプターモジュールがインストールされているか
        /// </summary>
        private bool IsAdapterComponentInstalledImpl(string moduleDirectory, string cadId, string cadVersion, bool isWriterOnly)
        {
            foreach (var service in ConfigSetting.ServiceList.Items)
            {
                if (service.CadId == cadId)
                {
                    if (isWriterOnly)
                    {
                        if (service.IsWriter == null)
                            continue;

                        if(service.IsWriter.Value == false)
                            continue;
                    }

                    var conditionList = service.ConditionList.Items;

                    if (conditionList.Any())
                    {
                        string path = null;
                        foreach (var condition in conditionList)
                        {
                            // Without a version, the first condition whose path exists returns
                            // true; if none exists, path holds the last condition's path and the
                            // check below returns false without trying further services.
                            if (cadVersion == null)
                            {
                                path = Path.Combine(moduleDirectory, condition.ComponentPath);
                                if (!File.Exists(path) && !Directory.Exists(path))
                                    continue;

                                // Adapter を指定しない場合は見つかったらそこで終了
                                return true;
                            }

                            // With a version, the last condition carrying exactly that version
                            // decides; if none does, path stays null and the next service is
                            // tried.
                            if (cadVersion == condition.CadVersion)
                            {
                                path = Path.Combine(moduleDirectory, condition.ComponentPath);
                            }
                        }

                        if (string.IsNullOrEmpty(path))
                        {
                            continue;
                        }

                        return File.Exists(path) || Directory.Exists(path);
                    }

                    return true;
                }
            }

            return false;
        }

        public static string GetExtension(string fileName)
        {
            return Path.GetExtension(fileName);
        }

        public static string GetFileNameWithoutExtension(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName);
        }

        public static string ChangeExtension(string path, string extension)
        {
            // Strips a trailing numeric version first, so part.prt.12 with .stp becomes part.stp
            // rather than part.prt.stp.
            var regex = new Regex("^(.*)\\.\\d+$");
            var match = regex.Match(path);
            if (match.Success)
            {
                path = match.Groups[1].Value;
            }

            return Path.ChangeExtension(path, extension);
        }

        /// <summary>
        ///     CAD ID からコンポーネント ID を探す
        /// </summary>
        private string FindAdapterServiceByCadId(bool isWriter, string cadId)
        {
            foreach (var service in ConfigSetting.ServiceList.Items)
            {
                if (service.CadId == cadId)
                {
                    if (service.IsWriter == null)
                    {
                        continue;
                    }

                    if (isWriter)
                    {
                        if (service.IsWriter == true)
                        {
                            return service.Id;
                        }
                    }

                    if (!isWriter)
                    {
                        if (service.IsWriter == false)
                        {
                            return service.Id;
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        ///     サービスIDからCAD IDと、書込み用／読み込み用を取得する
        /// </summary>
        public string FindAdapterCadIdByServiceId(string serviceId, out bool? isWriter)
        {
            // isWriter is null both when no service has that ID and when the found service has no
            // flag, so the returned CAD ID must be checked as well.
            isWriter = null;
            foreach (var service in ConfigSetting.ServiceList.Items)
            {
                if (service.Id == serviceId)
                {
                    isWriter = service.IsWriter;
                    return service.CadId;
                }
            }

            return null;
        }

        /// <summary>
        ///     サービスIDから、サブサービスを取得する
        /// </summary>
        public InternalServiceList GetInternalServiceList(string serviceId)
        {
            foreach (var service in ConfigSetting.ServiceList.Items)
            {
                if (service.Id == serviceId)
                {
                    // Returns the first matching service's list, which can itself be null.
                    return service.InternalServiceList;
                }
            }

            return null;
        }

        /// <summary>
        ///     対応ファイルの一覧を取得する
        /// </summary>

        public ObservableCollection<CadListItem> CadList
        {
            // Returns the collection held by ControllerSetting, so changes made through either are
            // seen by both.
            get { return ControllerSetting.CadList.Items; }
        }

        /// <summary>
        ///     サービスIDから、PARAMETER属性を取得する
        /// </summary>
        public string GetParameterSectionByServiceId(string serviceId)
        {
            // A null result here leaves SolrevioParameterSet with a null section name.
            foreach (var service in ConfigSetting.ServiceList.Items)
            {
                if (service.Id == serviceId)
                {
                    return service.ParameterSection;
                }
            }

            return null;
        }

        public bool? IsFwbAdapterDefault(string serviceId, Dictionary<string, string> serviceIdToDefaultAdapterType)
        {
            // Entries in serviceIdToDefaultAdapterType take precedence: "fwb" gives true and any
            // other value false, without consulting the service list. Otherwise null means no
            // default is known; the dictionary itself must not be null.
            if (serviceIdToDefaultAdapterType.ContainsKey(serviceId))
            {
                return serviceIdToDefaultAdapterType[serviceId] == "fwb";
            }

            foreach (var service in ConfigSetting.ServiceList.Items)
            {
                if (service.Id == serviceId)
                {
                    if (service.DefaultAdapterType == null)
                    {
                        return null;
                    }

                    return service.DefaultAdapterType == "fwb";
                }
            }

            return null;
        }

        public List<InstalledService> GetInstalledServiceList(string moduleDirectory)
        {
            List<InstalledService> installedServiceList = new List<InstalledService>();

            foreach (var service in ConfigSetting.ServiceList.Items)
            {
                // Adds one entry per condition whose path exists, so a service can appear once per
                // installed CAD version, and services without conditions never appear, unlike in
                // IsAdapterComponentInstalled.
                foreach (var condition in service.ConditionList.Items)
                {
                    string path = Path.Combine(moduleDirectory, condition.ComponentPath);
                    if (File.Exists(path) || Directory.Exists(path))
                    {
                        installedServiceList.Add(new InstalledService
                        {
                            ServiceId = service.Id,
                            CadVersion = condition.CadVersion
                        });
                    }
                }
            }

            return installedServiceList;
        }

        /// <summary>
        ///     CADインストールディレクトリ設定が必要かどうかを判定する
        /// </summary>
        public bool IsInstallDirectorySettingRequired(string cadId)
        {
            // Seven CAD IDs need it; their standalone and Cf variants, e.g. 170 or 317, return
            // false.
            switch (cadId)
            {
                case CadId.Ideas:
                case CadId.Creo:
                case CadId.Nx:
                case CadId.CreoElementsDirect:
                case CadId.CatiaV5:
                case CadId.Xcad:
                case CadId.SolidWorks:
                    return true;
                default:
                    return false;
            }
        }
    }
}
