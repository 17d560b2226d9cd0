// Stands in for the ERP application server: the function members 009 calls (dialogs, settings, progress, caller) and the
// production order's change-quantity function (ChngQtyPO of class 1188) that 009 runs.
using System.Linq;
using NorisHost;

namespace Noris.Srv
{
    /// <summary>How the host runs a function another one starts.</summary>
    public partial class NrsCowleySettings
    {
        public enum CheckPermissionsKind { Standard, None }

        public CheckPermissionsKind CheckPermissionsType { get; set; }
    }

    /// <summary>What the host shows when the function ends.</summary>
    public partial class CowleyModificator
    {
        /// <summary>Whether the records of ResultSet are shown to the user.</summary>
        public bool ShowResults { get; set; }
    }

    public partial class NrsCowley
    {
        private bool _InitDone;

        /// <summary>The object the function was started from (Initialize's parent: a Cowley or an instance).</summary>
        public object Caller { get; private set; }

        public CowleyModificator Modificator { get; } = new CowleyModificator();

        /// <summary>The page of the function's dialog (the stand-in opens none).</summary>
        public int PageId => 0;

        /// <summary>As GetCowley; without ThrowIfNotFound an unregistered function gives null.</summary>
        public static NrsCowley GetCowley(int classNumber, string functionName, int folderNumber, NrsCowleySettings settings = null, bool ThrowIfNotFound = true)
        {
            if (!ThrowIfNotFound && !Host.HasFunction(classNumber, functionName)) return null;
            return GetCowley(classNumber, functionName, folderNumber);
        }

        /// <summary>As GetCowley; the stand-in checks no permissions, whatever the settings.</summary>
        public static NrsCowley GetCowley(int classNumber, string functionName, int folderNumber, bool initialize, NrsCowleySettings settings) => GetCowley(classNumber, functionName, folderNumber, initialize);

        /// <summary>The user changed a relation on the function's dialog, as the host's dialog reports it.</summary>
        public void ChangeRelation(RelationChangedEventArgs e)
        {
            RelationChangedAfter(e);
            OnRelationChangedAfter(e);
        }

        /// <summary>The function runs on the instance's record, started from the instance.</summary>
        public void Initialize(INrsInstance instance) => Initialize(new Int32Array(instance?.RecordNumber ?? 0), instance);

        /// <summary>
        /// Initialises the function (once), shows its dialog, then runs it. The stand-in has no screen: the dialog is noted and
        /// answered from ModalWindows.Answers (0 OK, else cancel; OK when none is queued); cancel leaves
        /// ParamsOK false and runs nothing.
        /// </summary>
        public void RunDialog()
        {
            if (!_InitDone) InitHost();
            SetParamsHost();
            ParamsOK = false;
            if (ModalWindows.Dialog("function " + FunctionName, 0) != 0) return;
            Run();
        }
    }

    public partial interface INrsCowley
    {
        void Initialize(INrsInstance instance);
        void RunDialog();
    }

    public partial class CowleyProgress
    {
        public void Init(int minimum, int maximum, bool canCancel) => Init(minimum, maximum);

        public void DoProgressRelative(int step, string text)
        {
            DoProgressRelative(step);
            Text = text;
        }
    }

    public static partial class ModalWindows
    {
        /// <summary>A dialog the user confirms (0) or cancels.</summary>
        internal static int Dialog(string text, int defaultAnswer) => Answer(text, defaultAnswer);
    }

    /// <summary>The host's function that changes the quantity (qty) of production orders (class 1188) to the parameter qty.</summary>
    public partial class ChngQtyPOCwl : NrsCowley
    {
        public void ChngQtyPO()
        {
            foreach (int order in RecordNumbers)
                using (INrsInstance inst = NrsInstance.GetInstance(1188))
                {
                    inst.Retrieve(order);
                    inst.Master.SetItem(0, "qty", Params.GetItemDecimal(0, "qty", 0m));
                    inst.Update();
                }
        }
    }
}
