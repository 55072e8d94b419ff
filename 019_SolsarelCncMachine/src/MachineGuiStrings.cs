namespace Solsarel.Cnc.Machine
{
    /// <summary>
    /// Operator-facing titles, tooltips, icon keys and group names kept in one place so views share
    /// identical text and keys.
    /// </summary>
    public static class MachineGuiStrings
    {
        /// <summary>
        /// Group names are used as lookup keys rather than shown text, so renaming one detaches
        /// anything registered under the old name.
        /// </summary>
        public const string MachineToolbarGroup = @"MachineToolbar";
        public const string FileToolbarGroup = @"FileToolbar";
        public const string MachineSubgroup = @"Machine";
        public const string MachineTitleAllAxis = @"All";

        public const string PowerResetSubgroup = @"Power / Reset";
        public const string PowerResetTitle = @"Power";
        /// <summary>
        /// Icon keys name icons in the view layer's icon set; a key that matches no icon shows
        /// nothing rather than failing here.
        /// </summary>
        public const string PowerResetOnIconKey = @"PowerSettings";
        public const string PowerResetOffIconKey = @"Power";
        public const string PowerResetTooltipOn = @"Amplifier Power is On";
        public const string PowerResetTooltipOff = @"Amplifier Power is Off";

        public const string ResetControlTitle = @"Reset Control";
        public const string ResetControlTooltip = @"Forces control to reset all enables";
        public const string ResetControlIconKey = @"LockReset";

        public const string MachineInputToolbarGroup = @"MachineInputs";
        public const string MachineInputsTitleEStop = @"E-Stop";
        public const string MachineInputsTitleBreak = @"Break";
        public const string MachineInputsTitleSwProbe = @"Float";
        public const string MachineInputsTitleOhmic = @"Ohmic";

        public const string MachineInputTrueIconKey = @"CheckBoxBlankCircle";
        public const string MachineInputFalseIconKey = @"CheckBoxBlankCircleOutline";

        public const string MachineInputsOverridenTrueIconKey = @"CloseCircle";
        public const string MachineInputsOverridenFalseIconKey = @"CloseCircleOutline";

        public const string MachineOutputToolbarGroup = @"MachineOutputs";

        public const string HomingMenuGroup = @"Homing";
        public const string HomingMenuTitle = @"Home";
        public const string HomingMenuTooltipHomed = @"All axes homed";
        public const string HomingMenuTooltipUnhomed = @"Axes require homing";
        public const string HomingIconHomedKey = @"Home";
        public const string HomingIconUnhomedKey = @"HomeRemove";

        public const string MachineParkingSubgroup = @"Parking";
        /// <summary>
        /// Format string with one placeholder for the axis name, for example "Park Axis Z".
        /// </summary>
        public const string MachineTooltipDetailParkingAxis = @"Park Axis {0}";
        public const string MachineTooltipDetailParkingAll = @"Park All Axes";

        public const string MdiTitle = @"MDI";
        public const string MdiHistoryTitle = @"History";
        public const string MdiCommandTitle = @"Enter MDI Command";
        public const string MdiClearAllTitle = @"Clear All";
        public const string MdiSendTitle = @"Send";
        public const string MdiForceSyncTitle = @"Sync";

        public const string WorkOffsetTitle = @"Work Offsets";
        public const string WorkOffsetMeasureTitle = @"Measure Work Offset";
        public const string OffsetTabTitle = @"Offsets";
        public const string WorkOffsetProbeZCommandTitle = @"Probe Z Zero";
        public const string WorkOffsetProbeWCommandTitle = @"Probe W Zero";
        public const string WorkOffsetGoZeroTitle = @"Go Zero";
        public const string WorkOffsetProbeTitle = @"Probe";
        public const string WorkOffsetShortcutTitle = @"Quick Work Offset";
        public const string WorkOffsetShortcutMeasureTitle = @"Measure Work Offset with";
        public const string WorkOffsetCoordinateTitle = @"Coordinate";

        public const string ToolOffsetTitle = @"Tool Offsets";
        public const string ToolOffsetMeasureTitle = @"Measure Tool Offset";
        public const string ToolDiameterColumnTitle = @"Diameter";
        public const string ToolDescriptionColumnTitle = @"Description";
        public const string ToolOffsetGaugeBlockHeightZTitle = @"Gauge Block Height";

        public const string ToolNumberTitle = @"Tool";
        public const string ToolPocketTitle = @"Pocket";

        public const string ManualToolChangeTitle = @"Manual tool change in progress...";
        public const string ManualToolChangeContinueTitle = @"Continue";
        public const string ManualToolChangePromptText = @"Please change to the following tool before continuing:";
        public const string ManualToolChangeNumberTitle = @"Number:";
        public const string ManualToolChangeDiameterTitle = @"Diameter:";
        public const string ManualToolChangeLengthTitle = @"Length:";
        public const string ManualToolChangeDescriptionTitle = @"Description:";
        public const string ToolStatusGroupTitle = @"Tool Status";
        public const string ToolStatusActiveToolTitle = @"Tool";
        public const string ToolStatusNextToolTitle = @"Next Tool";
        public const string ToolStatusFeedRateTitle = @"Feed";
        public const string ToolStatusDwellTitle = @"Dwell";
        public const string ToolStatusSpindleSpeedTitle = @"Spindle Speed";

        public const string JogControlTitle = @"Mouse Jog";
        public const string MachineJogSettingsTitle = @"Axes Jog";
        public const string MachineJogHighFeedTitle = @"High Jog Feed";
        public const string MachineJogMediumFeedTitle = @"Medium Jog Feed";
        public const string MachineJogLowFeedTitle = @"Low Jog Feed";
        public const string MachineJogNegativeKeyTitle = @"Negative Key";
        public const string MachineJogPositiveKeyTitle = @"Positive Key";
        public const string MachineJogKeyTeachTitle = @"Teach Key";

        /// <summary>
        /// Read as a suffix appended after an axis name, giving "X-Axis Key Jogging".
        /// </summary>
        public const string MachineJogSettingsAxisTitle = @"-Axis Key Jogging";

        public const string LearningTitle = @"Learning...";

        public const string ArrowJogMapTitle = @"Arrow Key Map";
        public const string WasdfJogMapTitle = @"WASDF Key Map";

        public const string JogSettingsMapsTitle = @"Apply Default Key Map";
        public const string JogSettingsAvailableMapsTitle = @"Available Key Maps";
        public const string JogSettingsApplyMapTitle = @"Apply Map";

        public const string OverrideControlTitle = @"Override";
        /// <summary>
        /// These three are regular literals; they hold no backslash, so they match the verbatim
        /// form of the others.
        /// </summary>
        public const string RapidOverrideTitle = "Rapid";
        public const string FeedOverrideTitle = "Feed";
        public const string SpindleOverrideTitle = "Spindle";

        /// <summary>
        /// Format string with one placeholder for the count, for example "Notifications (3)".
        /// </summary>
        public const string NotificationTitleFormat = @"Notifications ({0})";
        public const string NotificationClearAllTitle = @"Clear All";
        public const string NotificationPopupTitle = @"New Notification!";

        public const string MachineAutoSubgroup = @"Automatic";
        public const string MachineTitleAutoRun = @"Run";
        public const string MachineTooltipDetailAutoRun = @"Run program";
        public const string MachineTitleAutoResume = @"Resume";
        public const string MachineTooltipDetailAutoResume = @"Resume program";
        public const string MachineTitleAutoStep = @"Step";
        public const string MachineTooltipDetailAutoStep = @"Step program";
        public const string MachineTitleAutoStop = @"Stop";
        public const string MachineTooltipDetailAutoStop = @"Stop running action";
        public const string MachineTitleAutoPause = @"Pause";
        public const string MachineTooltipDetailAutoPause = @"Pause running action";
        public const string MachineTitleAutoResetControl = @"Reset Control";
        public const string MachineTooltipDetailAutoResetControl = @"Reenable feed enables, exit drill canned cycle, exit cutter comp.";
        public const string MachineTitleAutoRevertProgram = @"Reload Main";
        public const string MachineTooltipDetailAutoRevertProgram = @"Switch back to the main program";

        public const string NcRestartMenuGroup = @"Restart";
        public const string MachineTitleAutoRestartFromBlock = @"Restart at Block";
        public const string MachineTitleAutoRestartFromPoint = @"Restart at Point";
        public const string MachineTooltipDetailAutoRestart = @"Run restart program";

        public const string MachineOutputsTitleLaser = @"Laser";
        public const string MachineTooltipDetailLaserPointer = @"Toggle Laser Pointer";

        public const string MachineLaserActiveIconKind = @"LedOn";
        public const string MachineLaserInactiveIconKind = @"LedOutline";
        public const string MachineLaserSettingsTitle = @"Laser";
        public const string MachineLaserOffsetGroupTitle = @"Laser Offsets";
        public const string XOffsetTitle = @"Offset X";
        public const string YOffsetTitle = @"Offset Y";
        public const string ZOffsetTitle = @"Offset Z";
        public const string AttachmentMeasureTitle = "Measure Offset";
        public const string ActiveAttachmentTitle = "Active Attachment";

        public const string MachineAttachmentSettingsTitle = @"Attachments";
        public const string AttachmentOnDwellTitle = @"On Dwell (s)";
        public const string AttachmentOffDwellTitle = @"Off Dwell (s)";
        public const string AttachmentRapidHeightTitle = @"Rapid Height";
        public const string AttachmentOperationalHeightTitle = @"Operational Height";
        public const string AttachmentFeedTitle = @"Feed";
        public const string AttachmentPlungeFeedTitle = @"Plunge Feed";

        public const string GraphicDisplayMenuGroup = @"NcDisplayMenu";
        public const string GraphicToolbarMoveToPointTitle = @"Move to Selected Point";
        public const string GraphicToolbarMoveToLastTitle = @"Move to Last Executed Point";
        /// <summary>
        /// A regular literal, not verbatim, so the CR LF escape is a real line break that splits
        /// the button title over two lines.
        /// </summary>
        public const string GraphicToolbarRestartFromLastExecutedTitle = "Last\r\nRestart";
        public const string GraphicToolbarArmPointRestartTitle = @"Point Restart";
        public const string GraphicToolbarArmBlockRestartTitle = "Block Restart";
        public const string CurrentCommandsTitle = @"Current Commands";

        public const string WorkCoordinateMachineTitle = @"Machine";
        public const string WorkCoordinateWorkTitle = @"Work";

        public const string MachineMoveMenuGroup = @"MachineMove";
    }
}
