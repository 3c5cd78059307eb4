using System;
using System.Windows.Input;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using EcResources.Language;

using EcViewModel.DialogService;

namespace EcViewModel.DialogsVM
{
    public class ExportVariablesDialogViewModel : ViewModelBase
    {
        private ICommand n_okCommand;
        private ICommand n_cancelCommand;

        #region Data

        public string Version { get; set; }

        public string ProductName { get; set; }

        protected bool CanOk
        {
            get { return true; }
        }

        public bool OkPressed { get; set; }

        public string[] Filters
        {
            get;
            set;
        }
        public string SelectedFilter
        {
            get;
            set;
        }

        #endregion  // Data

        #region Commands

        public ICommand OkCommand
        {
            get
            {
                return this.n_okCommand ??
                    (this.n_okCommand = new RelayCommand(
                    p =>
                    {
                        this.Ok();
                    },
                    p =>
                    {
                        return this.CanOk;
                    }));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return this.n_cancelCommand ??
                    (this.n_cancelCommand = new RelayCommand(
                    p =>
                    {
                        this.Cancel();
                    },
                    p =>
                    {
                        return this.CanClose;
                    }));
            }
        }

        #endregion  // Commands

        public ExportVariablesDialogViewModel()
        {
            this.Filters = ViewModelSettings.VariableExportFormats.Select(f => f.GetName()).ToArray();
            this.SelectedFilter = this.Filters[0];
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            this.n_okCommand = null;
            this.n_cancelCommand = null;
        }

        private void Ok()
        {
            this.OkPressed = true;
            this.OnRequestClose();
        }

        private void Cancel()
        {
            this.OnRequestClose();
        }

        public IVariableExportFormat ExportFormat()
        {
            for (int n = 0; n < this.Filters.Length; ++n)
            {
                if (this.Filters[n] == this.SelectedFilter)
                {
                    return ViewModelSettings.VariableExportFormats[n];
                }
            }
            return ViewModelSettings.VariableExportFormats[0];
        }

        public static void Show(MainDialogViewModel mainDialogVm, IVariableExportFormatElem[] elems, string fileName, string formatName)
        {
            IVariableExportFormat format = ViewModelSettings.VariableExportFormats[0];

            if (ViewModelSettings.VariableExportFormats.Count > 1)  // More than one format
            {
                if (formatName != null)
                {
                    foreach (IVariableExportFormat f in ViewModelSettings.VariableExportFormats)
                    {
                        if (f.GetFormatType().Equals(formatName))
                        {
                            format = f;
                            break;
                        }
                    }
                }

                else  // Format name not given - ask user to select format
                {
                    ExportVariablesDialogViewModel vm = new ExportVariablesDialogViewModel();
                    ServiceLocator.Resolve<IDialogService>().ShowDialog(mainDialogVm, vm);

                    if (!vm.OkPressed)
                    {
                        return;
                    }
                    format = vm.ExportFormat();
                }
            }

            format.Export(mainDialogVm, elems, fileName);
        }

        public class VariableExportFormatCsv : IVariableExportFormat
        {
            public string GetName()
            {
                return EcLanguageManager.Instance[2241].Text;
            }

            public string GetFormatType()
            {
                return "CSV";
            }

            public void Export(MainDialogViewModel mainDialogVm, IVariableExportFormatElem[] elems, string fileName = null)
            {
                List<string[]> table = new List<string[]>();

                // TableHeader
                List<string> tableRow = new List<string> { "Name" };
                if (mainDialogVm.SelectedDeviceTreeNodeRecursive.Device.Emi.FeaturesGrp["ShowVariableComments"].GetAsBoolean(EcCore.EcEmiProperty.EObject.Selection))
                {
                    tableRow.Add("Comment");
                }
                tableRow.AddRange(new string[] { "Address", "Datatype", "Type", "BitOffset", "BitSize", "UM Address" });
                table.Add(tableRow.ToArray());

                foreach (IVariableExportFormatElem elem in elems)
                {
                    if (!elem.IsAlignmentEntry())
                    {
                        tableRow = new List<string>();

                        tableRow.Add(FormatString(elem.GetName()));
                        if (mainDialogVm.SelectedDeviceTreeNodeRecursive.Device.Emi.FeaturesGrp["ShowVariableComments"].GetAsBoolean(EcCore.EcEmiProperty.EObject.Selection))
                        {
                            tableRow.Add(FormatString(elem.GetComment()));
                        }
                        tableRow.Add(elem.GetSlaveAddress().ToString());
                        tableRow.Add(elem.GetDatatype());
                        tableRow.Add(elem.IsInput() ? "IN" : "OUT");
                        tableRow.Add(elem.GetBitOffset().ToString());
                        tableRow.Add(elem.GetBitSize().ToString());
                        tableRow.Add(elem.GetUMAddress().ToString());

                        table.Add(tableRow.ToArray());
                    }
                }

                Export(2241, 2242, mainDialogVm, table, fileName);
            }

            private static string FormatString(string s)
            {
                if (String.IsNullOrEmpty(s))
                {
                    return String.Empty;
                }

                s = s.Replace("\r\n", "\\r\\n");
                s = s.Replace("\r", "\\r");
                s = s.Replace("\n", "\\n");

                s = s.Replace(";", "_");

                return s;
            }

            public static void Export(int title, int filter, MainDialogViewModel mainDialogVm, IEnumerable<string[]> table, string fileName)
            {
                ISaveFileDialog sf = new SaveFileDialogViewModel();
                sf.FileName = "variables";
                sf.Title = EcLanguageManager.Instance[title].Text;
                sf.Filter = EcLanguageManager.Instance[filter].Text;

                if (fileName == null)
                {
                    if (!ServiceLocator.Resolve<IDialogService>().ShowSaveFileDialog(mainDialogVm, sf))
                    {
                        return;
                    }
                    fileName = sf.FileName;
                }

                try
                {
                    EcCore.EcMasterUnit.CsvHelper.Write(fileName, table);
                }
                catch (Exception ex)
                {
                    EcResources.Logger.InternalError.Assert(false, ex.Message);
                }

            }
        }

        public class VariableExportFormatPlc : IVariableExportFormat
        {
            public string GetName()
            {
                return EcLanguageManager.Instance[2252].Text;
            }

            public string GetFormatType()
            {
                return "PLC";
            }

            public void Export(MainDialogViewModel mainDialogVm, IVariableExportFormatElem[] elems, string fileName = null)
            {
                List<string[]> table;

                List<string[]> tableLocal = new List<string[]>();

                // TableHeader
                List<string> tableRow = new List<string> {
                    "Name", "Address", "Datatype", "Offset"
                };
                tableLocal.Add(tableRow.ToArray());

                table = tableLocal;

                foreach (IVariableExportFormatElem elem in elems)
                {
                    if (!elem.IsAlignmentEntry())
                    {
                        string plc;
                        if (elem.IsInput())
                        {
                            plc = "%I";
                        }
                        else
                        {
                            plc = "%Q";
                        }

                        string size;
                        uint bitSize = elem.GetBitSize();
                        if (bitSize == 1)
                        {
                            size = "X";
                        }
                        else if (bitSize == 8)
                        {
                            size = "B";
                        }
                        else if (bitSize == 16)
                        {
                            size = "W";
                        }
                        else if (bitSize == 32)
                        {
                            size = "D";
                        }
                        else if (bitSize == 64)
                        {
                            size = "L";
                        }
                        else
                        {
                            // Invalid size
                            continue;
                        }

                        uint bitOffset = elem.GetBitOffset();
                        if (bitSize == 1)
                        {
                            plc += size;
                            plc += (bitOffset / 8);
                            plc += ".";
                            plc += (bitOffset % 8);
                        }
                        else
                        {
                            if (bitOffset % 8 > 0)
                            {
                                continue;
                            }
                            plc += size;
                            plc += (bitOffset / 8);
                        }

                        table.Add(
                            new string[] { elem.GetName(), elem.GetSlaveAddress().ToString(), elem.GetDatatype(), plc }
                        );
                    }
                }

                ExportVariablesDialogViewModel.VariableExportFormatCsv.Export(2252, 2253, mainDialogVm, table.ToArray(), fileName);
            }
        }

        public class VariableExportFormatPdLayout : IVariableExportFormat
        {
            public const int COMMNET_COL_INDEX = 78;

            public string GetName()
            {
                return EcLanguageManager.Instance[2254].Text;
            }

            public string GetFormatType()
            {
                return "PDLAYOUT";
            }

            public void Export(MainDialogViewModel mainDialogVm, IVariableExportFormatElem[] elems, string fileName = null)
            {
                ISaveFileDialog sf = new SaveFileDialogViewModel();
                sf.FileName = "pdlayout";
                sf.Title = EcLanguageManager.Instance[2254].Text;
                sf.Filter = EcLanguageManager.Instance[2255].Text;

                if (fileName == null)
                {
                    if (!ServiceLocator.Resolve<IDialogService>().ShowSaveFileDialog(mainDialogVm, sf))
                    {
                        return;
                    }
                    fileName = sf.FileName;
                }

                List<Elem> groups = new List<Elem>();

                foreach (IVariableExportFormatElem elem in elems)
                {
                    string name = elem.GetSlaveName();
                    bool isInput = elem.IsInput();

                    Elem group = null;
                    foreach (Elem g in groups)
                    {
                        if (g.Name.Equals(name))
                        {
                            group = g;
                            break;
                        }
                    }
                    if (group == null)
                    {
                        group = new Elem { Name = name };
                        groups.Add(group);
                    }

                    if (isInput)
                    {
                        group.InputVariables.Add(elem);
                    }
                    else
                    {
                        group.OutputVariables.Add(elem);
                    }
                }

                List<string> lines = new List<string>();
                lines.Add("/* Process data layout. Generated by " + EcResources.EcOemDataManager.Instance["ProductName"] + " V" + EcBase.EcBaseDefaultSettings.EcBaseVersionString);
                lines.Add(" * DO NOT EDIT!");
                lines.Add(" * ");
                lines.Add(" * Sample Code:");
                lines.Add(" * ");
                lines.Add(" * // Getting the process image");
                lines.Add(" * EC_T_BYTE* pbyPDIn = ecatGetProcessImageInputPtr();");
                lines.Add(" * EC_T_BYTE* pbyPDOut = ecatGetProcessImageOutputPtr();");
                lines.Add(" * ");
                lines.Add(" * // Accessing the complete PD layout");
                lines.Add(" * T_PDLAYOUT_IN* pPDIn = (T_PDLAYOUT_IN*)pbyPDIn;");
                lines.Add(" * T_PDLAYOUT_OUT* pPDOut = (T_PDLAYOUT_OUT*)pbyPDOut;");
                lines.Add(" * ");
                lines.Add(" * // Accessing a single slave of the PD layout");
                lines.Add(" * T_PDLAYOUT_IN_SLAVE_1001* pSlaveIn = (T_PDLAYOUT_IN_SLAVE_1001*)(pbyPDIn + PDLAYOUT_IN_OFFSET_SLAVE_1001);");
                lines.Add(" * T_PDLAYOUT_OUT_SLAVE_1001* pSlaveOut = (T_PDLAYOUT_OUT_SLAVE_1001*)(pbyPDOut + PDLAYOUT_OUT_OFFSET_SLAVE_1001);");
                lines.Add(" */");

                lines.Add(string.Empty);
                lines.Add("#ifndef PDLAYOUT_H");
                lines.Add("#define PDLAYOUT_H");
                lines.Add(string.Empty);
                lines.Add("#include \"EcOs.h\"");
                lines.Add(string.Empty);

                AddSlaves(groups, true, false, lines);
                AddSlaves(groups, false, false, lines);

                AddSlaves(groups, true, true, lines);
                AddSlaves(groups, false, true, lines);

                lines.Add("#endif");

                File.WriteAllLines(fileName, lines);
            }

            private static void AddSlaves(List<Elem> groups, bool forInput, bool forPd, List<string> lines)
            {
                if (forPd)
                {
                    if (forInput)
                    {
                        lines.Add("/*-INPUT PD LAYOUT-----------------------------------------------------------*/");
                    }
                    else
                    {
                        lines.Add("/*-OUTPUT PD LAYOUT----------------------------------------------------------*/");
                    }
                }
                else
                {
                    if (forInput)
                    {
                        lines.Add("/*-INPUT SLAVES--------------------------------------------------------------*/");
                    }
                    else
                    {
                        lines.Add("/*-OUTPUT SLAVES-------------------------------------------------------------*/");
                    }
                }
                lines.Add(string.Empty);

                int iResCnt = 0;

                if (forPd)
                {
                    string snPackedPdLayout = "t_" + FormatName("PdLayout_" + (forInput ? "IN" : "OUT"));
                    // PdLayout - Start

                    lines.Add("#include EC_PACKED_INCLUDESTART(1)");
                    lines.Add("typedef struct _" + snPackedPdLayout.ToUpper());
                    lines.Add("{");
                }

                iResCnt = 0;
                foreach (Elem group in groups)
                {
                    string sn = "t_pdlayout_" + (forInput ? "in_" : "out_") + FormatName(group.Name);

                    if (forInput && group.InputVariables.Count == 0)
                    {
                        continue;
                    }

                    if (!forInput && group.OutputVariables.Count == 0)
                    {
                        continue;
                    }

                    List<IVariableExportFormatElem> variables = forInput ? group.InputVariables : group.OutputVariables;

                    if (!forPd)
                    {
                        // Slave - Start
                        iResCnt = 0;

                        lines.Add("#include EC_PACKED_INCLUDESTART(1)");
                        lines.Add(String.Format("#define {0} {1}", ("pdlayout_" + (forInput ? "in_" : "out_") + "offset_" + FormatName(group.Name)).ToUpper(), variables[0].GetBitOffset() / 8));
                        lines.Add("typedef struct _" + sn.ToUpper());
                        lines.Add("{");
                    }

                    foreach (IVariableExportFormatElem elem in variables)
                    {
                        if (!forPd && elem == variables[0])
                        {
                            uint bitOffset = elem.GetBitOffset() % 8;
                            if (bitOffset > 0)
                            {
                                AddReserveds(bitOffset, lines, ref iResCnt);
                            }
                        }

                        if (elem.IsAlignmentEntry())
                        {
                            AddReserveds(elem.GetBitSize(), lines, ref iResCnt);
                            continue;
                        }


                        string line;

                        string name = elem.GetName();
                        int pos = name.IndexOf('.');
                        if (pos != -1)
                        {
                            name = name.Substring(pos + 1);
                        }
                        if (forPd)
                        {
                            name = FormatName(elem.GetSlaveName()) + "_" + name;
                        }
                        string[] type = FormatDataType(elem.GetDatatype(), elem.GetBitSize()).Split(':');
                        bool isBit = false;
                        if (type[0].Equals("T_BIT"))
                        {
                            isBit = true;
                            type[0] = "EC_T_BYTE";
                        }

                        line = "  " + FormatString(type[0], 11) + " " + FormatVarName(name, type[0]);
                        if (isBit)
                        {
                            if (type.Length > 1)
                            {
                                uint bitSize = UInt32.Parse(type[1]);
                                if (bitSize > 8)
                                {
                                    uint byteSize = bitSize / 8;
                                    bitSize %= 8;
                                    AddReserveds(byteSize * 8, lines, ref iResCnt);
                                }
                                line += " : " + bitSize + ";";
                            }
                            else
                            {
                                line += " : 1;";
                            }
                        }
                        else
                        {
                            if (type.Length > 1)
                            {
                                line += "[" + type[1] + "];";
                            }
                            else
                            {
                                line += ";";
                            }
                        }
                        line = FormatString(line, VariableExportFormatPdLayout.COMMNET_COL_INDEX);


                        line += String.Format(" // {0} (Offset: {1}.{2}, Size: {3}.{4}, Datatype: {5})",
                            elem.GetName(),
                            elem.GetBitOffset() / 8,
                            elem.GetBitOffset() % 8,
                            elem.GetBitSize() / 8,
                            elem.GetBitSize() % 8,
                            elem.GetDatatype()
                        );
                        lines.Add(line);

                        if (forPd)
                        {
                            IVariableExportFormatElem nextElem = GetNextElem(groups, forInput, elem);
                            if (nextElem != null)
                            {
                                uint bitOffset = elem.GetBitOffset() + elem.GetBitSize();
                                if (bitOffset < nextElem.GetBitOffset())
                                {
                                    AddReserveds(nextElem.GetBitOffset() - bitOffset, lines, ref iResCnt);
                                }
                            }
                            else
                            {
                                uint bitOffset = (elem.GetBitOffset() + elem.GetBitSize()) % 8;
                                if (bitOffset > 0)
                                {
                                    AddReserveds(8 - bitOffset, lines, ref iResCnt);
                                }
                            }
                        }
                        else
                        {
                            if (elem == variables[variables.Count - 1])
                            {
                                uint bitOffset = (elem.GetBitOffset() + elem.GetBitSize()) % 8;
                                if (bitOffset > 0)
                                {
                                    AddReserveds(8 - bitOffset, lines, ref iResCnt);
                                }
                            }
                        }
                    }

                    if (!forPd)
                    {
                        // Slave - End
                        lines.Add("} EC_PACKED(1) " + sn.ToUpper() + ";");
                        lines.Add("#include EC_PACKED_INCLUDESTOP");
                        lines.Add(string.Empty);
                    }
                }

                if (forPd)
                {
                    string snPackedPdLayout = "t_" + FormatName("PdLayout_" + (forInput ? "IN" : "OUT"));
                    // PdLayout - End
                    lines.Add("} EC_PACKED(1) " + snPackedPdLayout.ToUpper() + ";");
                    lines.Add("#include EC_PACKED_INCLUDESTOP");
                    lines.Add(string.Empty);
                }
            }

            private static void AddReserveds(uint bitSize, List<string> lines, ref int reservedId)
            {
                uint tmp = bitSize;

                uint iBytes = tmp / 8;
                uint iBits = tmp % 8;


                if (iBytes > 0)
                {
                    if (iBytes > 1)
                    {
                        lines.Add(
                            FormatString("  EC_T_BYTE   byReserved" + (reservedId++) + "[" + iBytes + "];", VariableExportFormatPdLayout.COMMNET_COL_INDEX) + " // Reserved bytes"
                        );
                    }
                    else
                    {
                        lines.Add(
                            FormatString("  EC_T_BYTE   byReserved" + (reservedId++) + ";", VariableExportFormatPdLayout.COMMNET_COL_INDEX) + " // Reserved byte"
                        );
                    }
                }
                if (iBits > 0)
                {
                    if (iBits > 1)
                    {
                        lines.Add(
                            FormatString("  EC_T_BYTE   byReserved" + (reservedId++) + " : " + iBits + ";", VariableExportFormatPdLayout.COMMNET_COL_INDEX) + " // Reserved bits"
                        );
                    }
                    else
                    {
                        lines.Add(
                            FormatString("  EC_T_BYTE   byReserved" + (reservedId++) + " : 1;", VariableExportFormatPdLayout.COMMNET_COL_INDEX) + " // Reserved bit"
                        );
                    }
                }
            }

            private static IVariableExportFormatElem GetNextElem(IEnumerable<Elem> groups, bool forInput, IVariableExportFormatElem elem)
            {
                bool bNextFound = false;
                foreach (Elem group in groups)
                {
                    if (forInput && group.InputVariables.Count == 0)
                    {
                        continue;
                    }
                    if (!forInput && group.OutputVariables.Count == 0)
                    {
                        continue;
                    }

                    foreach (IVariableExportFormatElem nextVariable in (forInput ? group.InputVariables : group.OutputVariables))
                    {
                        if (bNextFound)
                        {
                            return nextVariable;
                        }
                        if (nextVariable == elem)
                        {
                            bNextFound = true;
                        }
                    }
                }
                return null;
            }

            private static string FormatName(string name)
            {
                string n = name;

                if (n.IndexOf('[') != -1)
                {
                    n = n.Substring(0, n.IndexOf('['));
                }

                string s = string.Empty;
                foreach (char c in n.ToCharArray())
                {
                    if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
                    {
                        s += c;
                    }
                    else
                    {
                        s += "_";
                    }
                }

                return s.Replace("__", "_").Trim(new char[] { '_' });
            }

            private static string FormatString(string name, int len)
            {
                while (name.Length < len)
                {
                    name += " ";
                }
                return name;
            }

            private static string FormatVarName(string name, string type)
            {
                string n = FormatName(name);

                if (n.Length > 1)
                {
                    n = n.Substring(0, 1).ToUpper() + n.Substring(1);
                }

                if (type.Equals("T_BIT"))
                {
                    return "b" + n;
                }
                if (type.Equals("EC_T_BYTE"))
                {
                    return "by" + n;
                }
                if (type.Equals("EC_T_WORD"))
                {
                    return "w" + n;
                }
                if (type.Equals("EC_T_DWORD"))
                {
                    return "dw" + n;
                }
                if (type.Equals("EC_T_SBYTE"))
                {
                    return "sby" + n;
                }
                if (type.Equals("EC_T_SWORD"))
                {
                    return "sw" + n;
                }
                if (type.Equals("EC_T_SDWORD"))
                {
                    return "sdw" + n;
                }
                if (type.Equals("EC_T_INT"))
                {
                    return "n" + n;
                }
                if (type.Equals("EC_T_UINT"))
                {
                    return "n" + n;
                }
                if (type.Equals("EC_T_INT64"))
                {
                    return "qw" + n;
                }
                if (type.Equals("EC_T_UINT64"))
                {
                    return "qw" + n;
                }
                if (type.Equals("EC_T_REAL"))
                {
                    return "f" + n;
                }
                if (type.Equals("EC_T_CHAR"))
                {
                    return "sz" + n;
                }

                return n;
            }

            private static string FormatDataType(string name, uint bitSize)
            {
                if (!String.IsNullOrEmpty(name))
                {
                    if (name.Equals("BOOL"))
                    {
                        return "T_BIT";
                    }
                    if (name.Equals("BIT1"))
                    {
                        return "T_BIT";
                    }
                    if (name.Equals("BIT2"))
                    {
                        return "T_BIT:2";
                    }
                    if (name.Equals("BIT3"))
                    {
                        return "T_BIT:3";
                    }
                    if (name.Equals("BIT4"))
                    {
                        return "T_BIT:4";
                    }
                    if (name.Equals("BIT5"))
                    {
                        return "T_BIT:5";
                    }
                    if (name.Equals("BIT6"))
                    {
                        return "T_BIT:6";
                    }
                    if (name.Equals("BIT7"))
                    {
                        return "T_BIT:7";
                    }
                    if (name.Equals("BIT8"))
                    {
                        return "T_BIT:8";
                    }
                    if (name.Equals("SINT"))
                    {
                        return "EC_T_SBYTE";
                    }
                    if (name.Equals("INT"))
                    {
                        return "EC_T_SWORD";
                    }
                    if (name.Equals("DINT"))
                    {
                        return "EC_T_SDWORD";
                    }
                    if (name.Equals("LINT"))
                    {
                        return "EC_T_INT64";
                    }
                    if (name.Equals("USINT"))
                    {
                        return "EC_T_BYTE";
                    }
                    if (name.Equals("UINT"))
                    {
                        return "EC_T_WORD";
                    }
                    if (name.Equals("UDINT"))
                    {
                        return "EC_T_DWORD";
                    }
                    if (name.Equals("ULINT"))
                    {
                        return "EC_T_UINT64";
                    }
                    if (name.Equals("REAL"))
                    {
                        return "EC_T_FLOAT";
                    }
                    if (name.Equals("LREAL"))
                    {
                        return "EC_T_REAL";
                    }
                    if (name.StartsWith("STRING"))
                    {
                        return "EC_T_CHAR:" + bitSize / 8;
                    }
                    if (name.StartsWith("ARRAY") && name.EndsWith("OF BYTE"))
                    {
                        return "EC_T_BYTE:" + bitSize / 8;
                    }
                    if (name.StartsWith("ARRAY") && name.EndsWith("OF UINT"))
                    {
                        return "EC_T_WORD:" + bitSize / 16;
                    }
                    if (name.Equals("BYTE"))
                    {
                        return "EC_T_BYTE";
                    }
                    if (name.Equals("WORD"))
                    {
                        return "EC_T_WORD";
                    }
                    if (name.Equals("DWORD"))
                    {
                        return "EC_T_DWORD";
                    }
                    if (name.Equals("BITARR8"))
                    {
                        return "T_BIT:8";
                    }
                    if (name.Equals("BITARR16"))
                    {
                        return "T_BIT:16";
                    }
                    if (name.Equals("BITARR32"))
                    {
                        return "T_BIT:32";
                    }
                }

                if (bitSize % 8 == 0)
                {
                    return "EC_T_BYTE:" + bitSize / 8;
                }

                return "T_BIT:" + bitSize;
            }

            public class Elem
            {
                public Elem()
                {
                    this.InputVariables = new List<IVariableExportFormatElem>();
                    this.OutputVariables = new List<IVariableExportFormatElem>();
                }

                public string Name{get;set;}
                public List<IVariableExportFormatElem> InputVariables
                {
                    get;
                    private set;
                }
                public List<IVariableExportFormatElem> OutputVariables
                {
                    get;
                    private set;
                }
            }
        }
    }
}
