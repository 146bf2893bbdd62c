using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using RemotePLC.Models;
using RemotePLC.PopupViewModels;
using RemotePLC.Resources;
using RemotePLC.Utilities;
using System;
using System.Threading.Tasks;
using System.Windows.Input;



#if IOS
using UIKit;
#endif
#if ANDROID
using Microsoft.Maui.Graphics;
using static Android.Bluetooth.BluetoothClass;
#endif



namespace RemotePLC.ViewModels.ProjectInformationVM
{
    public class ProjectInformationVM : MyBaseViewModel
    {
        #region Variable and Property

        private ImageSource _imgSrcBack;
        public ImageSource ImgSrcBack
        {
            get => _imgSrcBack;
            set => SetProperty(ref _imgSrcBack, value);
        }

        private ImageSource _imgSrcRefresh;
        public ImageSource ImgSrcRefresh
        {
            get => _imgSrcRefresh;
            set => SetProperty(ref _imgSrcRefresh, value);
        }

        private string _lblProjectName;
        public string LblProjectName
        {
            get => _lblProjectName;
            set => SetProperty(ref _lblProjectName, value);
        }


        private string _lblProjectSize;
        public string LblProjectSize
        {
            get => _lblProjectSize;
            set => SetProperty(ref _lblProjectSize, value);
        }

        private string _lblStatusName;
        public string LblStatusName
        {
            get => _lblStatusName;
            set => SetProperty(ref _lblStatusName, value);
        }

        private string _lblCPUTypeName;
        public string LblCPUTypeName
        {
            get => _lblCPUTypeName;
            set => SetProperty(ref _lblCPUTypeName, value);
        }

        private string _lblProjectFile;
        public string LblProjectFile
        {
            get => _lblProjectFile;
            set => SetProperty(ref _lblProjectFile, value);
        }

        private string _lblLastUpdatedDate;
        public string LblLastUpdatedDate
        {
            get => _lblLastUpdatedDate;
            set => SetProperty(ref _lblLastUpdatedDate, value);
        }


        private string _lblCurrentScanTime;
        public string LblCurrentScanTime
        {
            get => _lblCurrentScanTime;
            set => SetProperty(ref _lblCurrentScanTime, value);
        }


        private string _lblMinimumScanTime;
        public string LblMinimumScanTime
        {
            get => _lblMinimumScanTime;
            set => SetProperty(ref _lblMinimumScanTime, value);
        }


        private string _lblMaximumScanTime;
        public string LblMaximumScanTime
        {
            get => _lblMaximumScanTime;
            set => SetProperty(ref _lblMaximumScanTime, value);
        }



        private double _projectSizeProgress = 0;
        public double ProjectSizeProgress
        {
            get => _projectSizeProgress;
            set => SetProperty(ref _projectSizeProgress, value);
        }


        private double _projectFileProgress = 0;
        public double ProjectFileProgress
        {
            get => _projectFileProgress;
            set => SetProperty(ref _projectFileProgress, value);
        }

        private Color _projectSizeProgressColor;
        public Color ProjectSizeProgressColor
        {
            get => _projectSizeProgressColor;
            set => SetProperty(ref _projectSizeProgressColor, value);
        }

        private Color _projectFileProgressColor;
        public Color ProjectFileProgressColor
        {
            get => _projectFileProgressColor;
            set => SetProperty(ref _projectFileProgressColor, value);
        }

        private ProjectInfo projectInfo;

        private bool _isRefreshingIndicator = false;
        public bool IsRefreshingIndicator
        {
            get => _isRefreshingIndicator;
            set => SetProperty(ref _isRefreshingIndicator, value);
        }

        private bool _isVisibleStackProgress = false;
        public bool IsVisibleStackProgress
        {
            get => _isVisibleStackProgress;
            set => SetProperty(ref _isVisibleStackProgress, value);
        }

        private bool _isVisibleProjectInfoPage = false;
        public bool IsVisibleProjectInfoPage
        {
            get => _isVisibleProjectInfoPage;
            set => SetProperty(ref _isVisibleProjectInfoPage, value);
        }

        private bool _isVisibleStackIndicator = false;
        public bool IsVisibleStackIndicator
        {
            get => _isVisibleStackIndicator;
            set => SetProperty(ref _isVisibleStackIndicator, value);
        }

        private bool _isLoadingProjectInfo = false;
        public bool IsLoadingProjectInfo
        {
            get => _isLoadingProjectInfo;
            set => SetProperty(ref _isLoadingProjectInfo, value);
        }

        private bool _isVisibleStkProjectInfoPage = true;
        public bool IsVisibleStkProjectInfoPage
        {
            get => _isVisibleStkProjectInfoPage;
            set => SetProperty(ref _isVisibleStkProjectInfoPage, value);
        }


        private string _lblActivityIndicator;
        public string LblActivityIndicator
        {
            get => _lblActivityIndicator;
            set => SetProperty(ref _lblActivityIndicator, value);
        }

        private bool bIsRefreshing = false;


        private readonly double MAX_PROJECT_SIZE = 8000;
        private readonly double MAX_PROJECT_FILE_SIZE = 262144;
        #endregion

        public ProjectInformationVM(CommPopupVM commPopupVM) : base(commPopupVM)
        {
            LblActivityIndicator = AppResource.MessageID_79;

            OnPageLoad(AppTheme);
        }

        private async Task UpdateProjectInfo()
        {
            try
            {
                    PLCInformation plcInfo = await ClickPLC.SelectedPLC.ReadPLCInformation();
                    if (plcInfo != null)
                    {
                        Error? err = ErrorTable.Get(plcInfo.ErrorCode);

                        string currentScanTime = "";
                        string MinScanTime = "";
                        string MaxScanTime = "";

                        ushort[] scanTimes = (ushort[])await ClickPLC.SelectedPLC.Read2("SD", 10, 3);
                        if (scanTimes != null && scanTimes.Length >= 3)
                        {
                            currentScanTime = scanTimes[0].ToString();
                            MinScanTime = scanTimes[1].ToString();
                            MaxScanTime = scanTimes[2].ToString();
                        }

                        projectInfo = new ProjectInfo()
                        {
#pragma warning disable CS8602
                            Name = plcInfo.ProjectName,
#pragma warning restore CS8602
                            CPU = ClickPLC.SelectedPLC.CPUID,
                            ProjectSize = (int)plcInfo.ProjectNiemonicSize,
                            ProjectFileSize = (int)plcInfo.ProjectTagCommnetSize,
                            Status = err == null ? "GOOD" : (err.Type == 0 ? "ERROR" : (err.Type == 1 ? "WARNING" : "GOOD")),
                            LastUpdatedOn = plcInfo.LastUpdated.ToString("MMMM dd,yyyy,HH:mm:ss"),
                            CurrentScanTime = string.IsNullOrEmpty(currentScanTime) ? 0 : int.Parse(currentScanTime),
                            MinimumScanTime = string.IsNullOrEmpty(MinScanTime) ? 0 : int.Parse(MinScanTime),
                            MaximumScanTime = string.IsNullOrEmpty(MaxScanTime) ? 0 : int.Parse(MaxScanTime)
                        };
                    }

                    ShowProjectInfo();
            }
            catch (System.Exception e)
            {
                ErrorLogging.LogError("ProjectInformationVM::UpdateProjectInfo failed. " + e.Message);
            }
        }

        private void ShowProjectInfo()
        {
            try
            {
                if (projectInfo == null)
                {
                    return;
                }

                LblProjectName = projectInfo.Name;
                LblCPUTypeName = ModuleList.GetName(projectInfo.CPU);
                LblProjectSize = string.Format($"{projectInfo.ProjectSize} steps / {MAX_PROJECT_SIZE} steps");
                LblProjectFile = string.Format($"{projectInfo.ProjectFileSize} bytes / {MAX_PROJECT_FILE_SIZE} bytes");
                LblStatusName = projectInfo.Status;
                LblLastUpdatedDate = projectInfo.LastUpdatedOn;
                LblCurrentScanTime = projectInfo.CurrentScanTime.ToString() + " ms";
                LblMinimumScanTime = projectInfo.MinimumScanTime.ToString() + " ms";
                LblMaximumScanTime = projectInfo.MaximumScanTime.ToString() + " ms";

                ProjectSizeProgress = projectInfo.ProjectSize / MAX_PROJECT_SIZE;
                ProjectFileProgress = projectInfo.ProjectFileSize / MAX_PROJECT_FILE_SIZE;

                if ((ProjectSizeProgress * 100) >= 80)
                {
                    ProjectSizeProgressColor = Color.FromHex((AppTheme == AppTheme.Dark ? "#E11440" : "#FC1D1D"));
                }
                else
                {
                    ProjectSizeProgressColor = Color.FromHex((AppTheme == AppTheme.Dark ? "#149A29" : "#1DD50F"));
                }

                if ((ProjectFileProgress * 100) >= 80)
                {
                    ProjectFileProgressColor = Color.FromHex((AppTheme == AppTheme.Dark ? "#E11440" : "#FC1D1D"));
                }
                else
                {
                    ProjectFileProgressColor = Color.FromHex((AppTheme == AppTheme.Dark ? "#149A29" : "#1DD50F"));
                }

            }
            catch (System.Exception e)
            {
                ErrorLogging.LogError("ProjectInformationVM::ShowProjectInfo failed. " + e.Message);
            }
        }



        public override void OnPageLoad(AppTheme oSAppTheme)
        {
            try
            {
                base.OnPageLoad(oSAppTheme);

                ImgSrcBack = Constant.ImgBack((oSAppTheme == AppTheme.Dark));
                ImgSrcRefresh = Constant.ImgRefresh();

                Task.Run(async () =>
                {
                    IsVisibleStackIndicator = true;
                    IsLoadingProjectInfo = true;
                    IsVisibleStkProjectInfoPage = false;
                    await Task.Delay(20);
                    await UpdateProjectInfo();
                    IsVisibleStackIndicator = false;
                    IsLoadingProjectInfo = false;
                    IsVisibleStkProjectInfoPage = true;
                    IsVisibleProjectInfoPage = true;
                });
            }
            catch (System.Exception e)
            {
                ErrorLogging.LogError("ProjectInformationVM::OnPageLoad failed. " + e.Message);
            }
        }



        public ICommand BackTappedCommand => new Command(BackTapped);

        public ICommand RefreshBtnTapped => new Command(RefreshBtnCmnd);

        private void RefreshBtnCmnd()
        {
            try
            {
                if (bIsRefreshing)
                {
                    return;
                }

                if (!SetNavigating(true))
                {
                    return;
                }

                bIsRefreshing = true;

                Task.Run(DoRefresh);

            }
            catch (System.Exception e)
            {
                ErrorLogging.LogError("ProjectInformationVM::RefreshBtnCmnd failed. " + e.Message);
            }
        }

        private async void DoRefresh()
        {
            IsVisibleStackProgress = true;
            IsRefreshingIndicator = true;

            try
            {
                await Task.Delay(20);
                await UpdateProjectInfo();
                await Task.Delay(500);
            }
            catch (System.Exception e)
            {
                ErrorLogging.LogError("ProjectInformationVM::DoRefresh failed. " + e.Message);
            }

            IsRefreshingIndicator = false;
            IsVisibleStackProgress = false;
            bIsRefreshing = false;
            SetNavigating(false);
        }



        public ICommand OnNavigatedToCommand => new Command(OnNavigatedTo);
        public override void OnNavigatedTo()
        {
            try
            {
                base.OnNavigatedTo();
            }
            catch (System.Exception e)
            {
                ErrorLogging.LogError("ProjectInformationVM::OnNavigatedTo failed. " + e.Message);
            }
        }

        public ICommand OnNavigatedFromCommand => new Command(OnNavigatedFrom);
        public override void OnNavigatedFrom()
        {
            try
            {
                base.OnNavigatedFrom();
            }
            catch (System.Exception e)
            {
                ErrorLogging.LogError("ProjectInformationVM::OnNavigatedFrom failed. " + e.Message);
            }
        }
    }

    class ProjectInfo
    {

        public string? Name { get; set; }
        public ModuleID CPU { get; set; }
        public int ProjectSize { get; set; }
        public int ProjectFileSize { get; set; }
        public string Status { get; set; }
        public string? LastUpdatedOn { get; set; }
        public int CurrentScanTime { get; set; }
        public int MinimumScanTime { get; set; }
        public int MaximumScanTime { get; set; }
    }
}
