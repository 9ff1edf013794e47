// Core AutoCAD classes of general importance
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

using Autodesk.AutoCAD.Geometry;

namespace MSCUI_13
{
    /// <summary>
    /// Extension application whose Initialize and Terminate hooks are empty, so loading or
    /// unloading the assembly runs no setup or cleanup of its own.
    /// </summary>
    public class MyPlugin : Autodesk.AutoCAD.Runtime.IExtensionApplication
    {
        /// <summary>
        /// Called once when AutoCAD loads the assembly.
        /// </summary>
        void Autodesk.AutoCAD.Runtime.IExtensionApplication.Initialize()
        {

        }

        void Autodesk.AutoCAD.Runtime.IExtensionApplication.Terminate()
        {
        }

    }
}
