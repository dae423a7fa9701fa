/*
 * Exposes the robot's base offset settings, three translations and three rotations, as bindable
 * properties for the base tab. Each getter reads from the robot object the editor returns for
 * reading, and yields 0 when the editor, object or settings are missing. Each setter writes only
 * when the value differs, routing the change through CoDeSysHelper.ModifyObject. It then clears
 * that property's error entry and raises PropertyChanged in every case. SetObject copies a whole
 * settings object, or the Common defaults, through those setters.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core;
using System.ComponentModel;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Robot.RobotObject;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.BaseTab
{
    /// <summary>
    /// Editor, ErrorMessages and OnPropertyChanged, used throughout, come from TabItemViewModel.
    /// </summary>
    public class BaseTabItemViewModel: TabItemViewModel
    {

        #region Properties

        public double RotateY
        {
            // Example: with no editor, or an editor whose read object is null, the getter returns
            // 0.0.
            get => Editor?.GetRobotObjectToRead()?.BaseSettings?.RotateY ?? default(double);
            set
            {
                var robotObject = Editor?.GetRobotObjectToRead();
                // Writing the value already stored, say 90 over 90, skips ModifyObject entirely.
                if (robotObject != null && robotObject.BaseSettings.RotateY != value)
                {
                    // The read instance is not changed directly. ModifyObject receives the
                    // object's project handle and GUID plus a callback, which sets the field on
                    // the instance it is handed and returns that instance's MetaObject.
                    CoDeSysHelper.ModifyObject(robotObject.MetaObject.ProjectHandle, robotObject.MetaObject.ObjectGuid, (IRobotObject robotObjectToModify) =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.BaseSettings.RotateY = value;
                        }
                        return robotObjectToModify.MetaObject;
                    });
                }
                // These two steps run even when nothing was written, so the binding re-reads the
                // getter and any validation message stored under this property name is dropped.
                ErrorMessages.Remove(nameof(RotateY));
                OnPropertyChanged(nameof(RotateY));
            }
        }

        public double RotateZ
        {
            // Same read, compare, modify and notify sequence as RotateY, applied to
            // BaseSettings.RotateZ.
            get => Editor?.GetRobotObjectToRead()?.BaseSettings?.RotateZ ?? default(double);
            set
            {
                var robotObject = Editor?.GetRobotObjectToRead();
                if (robotObject != null && robotObject.BaseSettings.RotateZ != value)
                {
                    CoDeSysHelper.ModifyObject(robotObject.MetaObject.ProjectHandle, robotObject.MetaObject.ObjectGuid, (IRobotObject robotObjectToModify) =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.BaseSettings.RotateZ = value;
                        }
                        return robotObjectToModify.MetaObject;
                    });
                }
                ErrorMessages.Remove(nameof(RotateZ));
                OnPropertyChanged(nameof(RotateZ));
            }
        }

        public double RotateZStroke
        {
            // Same pattern as RotateY, applied to BaseSettings.RotateZStroke.
            get => Editor?.GetRobotObjectToRead()?.BaseSettings?.RotateZStroke ?? default(double);
            set
            {
                var robotObject = Editor?.GetRobotObjectToRead();
                if (robotObject != null && robotObject.BaseSettings.RotateZStroke != value)
                {
                    CoDeSysHelper.ModifyObject(robotObject.MetaObject.ProjectHandle, robotObject.MetaObject.ObjectGuid, (IRobotObject robotObjectToModify) =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.BaseSettings.RotateZStroke = value;
                        }
                        return robotObjectToModify.MetaObject;
                    });
                }
                ErrorMessages.Remove(nameof(RotateZStroke));
                OnPropertyChanged(nameof(RotateZStroke));
            }
        }

        public double TranslateX
        {
            // Same pattern as RotateY; TranslateY and TranslateZ below follow it too.
            get => Editor?.GetRobotObjectToRead()?.BaseSettings?.TranslateX ?? default(double);
            set
            {
                var robotObject = Editor?.GetRobotObjectToRead();
                if (robotObject != null && robotObject.BaseSettings.TranslateX != value)
                {
                    CoDeSysHelper.ModifyObject(robotObject.MetaObject.ProjectHandle, robotObject.MetaObject.ObjectGuid, (IRobotObject robotObjectToModify) =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.BaseSettings.TranslateX = value;
                        }
                        return robotObjectToModify.MetaObject;
                    });
                }
                ErrorMessages.Remove(nameof(TranslateX));
                OnPropertyChanged(nameof(TranslateX));
            }
        }

        public double TranslateY
        {
            get => Editor?.GetRobotObjectToRead()?.BaseSettings?.TranslateY ?? default(double);
            set
            {
                var robotObject = Editor?.GetRobotObjectToRead();
                if (robotObject != null && robotObject.BaseSettings.TranslateY != value)
                {
                    CoDeSysHelper.ModifyObject(robotObject.MetaObject.ProjectHandle, robotObject.MetaObject.ObjectGuid, (IRobotObject robotObjectToModify) =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.BaseSettings.TranslateY = value;
                        }
                        return robotObjectToModify.MetaObject;
                    });
                }
                ErrorMessages.Remove(nameof(TranslateY));
                OnPropertyChanged(nameof(TranslateY));
            }
        }

        public double TranslateZ
        {
            get => Editor?.GetRobotObjectToRead()?.BaseSettings?.TranslateZ ?? default(double);
            set
            {
                var robotObject = Editor?.GetRobotObjectToRead();
                if (robotObject != null && robotObject.BaseSettings.TranslateZ != value)
                {
                    CoDeSysHelper.ModifyObject(robotObject.MetaObject.ProjectHandle, robotObject.MetaObject.ObjectGuid, (IRobotObject robotObjectToModify) =>
                    {
                        if (robotObjectToModify != null)
                        {
                            robotObjectToModify.BaseSettings.TranslateZ = value;
                        }
                        return robotObjectToModify.MetaObject;
                    });
                }
                ErrorMessages.Remove(nameof(TranslateZ));
                OnPropertyChanged(nameof(TranslateZ));
            }
        }
        #endregion

        #region Contructors

        public BaseTabItemViewModel(){} 
        
        
        /// <summary>
        /// All six properties read and write through the editor passed here to the base class.
        /// </summary>
        public BaseTabItemViewModel(RobotEditor editor) : base(editor) { }

        #endregion

        /// <summary>
        /// Assigns through the property setters. Each value that differs from the stored one
        /// triggers its own ModifyObject call, and every property raises PropertyChanged;
        /// translations are set before rotations.
        /// </summary>
        public void SetObject(IBaseSettings baseSettings)
        {
            // A null argument resets all six properties to the Common defaults rather than leaving
            // them untouched.
            if (baseSettings == null)
            {
                TranslateX = Common.TRANSLATE_X_DEFAULT;
                TranslateY = Common.TRANSLATE_Y_DEFAULT;
                TranslateZ = Common.TRANSLATE_Z_DEFAULT;
                RotateZ = Common.ROTATE_Z_DEFAULT;
                RotateY = Common.ROTATE_Y_DEFAULT;
                RotateZStroke = Common.ROTATE_Z_STROKE_DEFAULT;
                return;
            }

            // Each setter compares against the currently stored value, so fields already equal to
            // baseSettings cause no write.
            TranslateX = baseSettings.TranslateX;
            TranslateY = baseSettings.TranslateY;
            TranslateZ = baseSettings.TranslateZ;
            RotateZ = baseSettings.RotateZ;
            RotateY = baseSettings.RotateY;
            RotateZStroke = baseSettings.RotateZStroke;
        }
    }
}
