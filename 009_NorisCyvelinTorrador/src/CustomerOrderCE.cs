using System;

using Noris.LCS.Base;
using Noris.LCS.Base.Managers;
using Noris.LCS.Interface.EPictures;
using Noris.LCS.Base.WorkflowTasks;
using Noris.LCS.Interface.EStates;
using Noris.LCS.Manufacturing.ProductionDivision;
using Noris.LCS.WareHouse;
using Noris.Mozaik.Manufacturing.ErpUI.ManufacturingManagement;
using Noris.History;
using Noris.LCS.Base.Managers.ManufacturingInformationController;
using Noris.LCS.Base.WorkflowTasks.Mobile;
using Noris.Mozaik.Base.Service.Interface;
using Noris.Mozaik.Base.Service;
using Noris.LCS.Base.WorkflowTasks.AppTasks;
using Noris.LCS.Interface.EEditStyles;
using Noris.LCS.WareHouse.CustomBrowser;
using Noris.LCS.WareHouse.ErpUI;
using Noris.LCS.Interface.EPrograms;
using Noris.LCS.Base.WpfTasks;
using Noris.LCS.Interface.EMessages;
using Noris.Srv;
using Noris.Srv.Attributes;
using Noris.Srv.Const;
using Noris.Srv.Configuration;
using Noris.Srv.Timeouts;
using Noris.Srv.Functions;
using Noris.Srv.Functions.NotificationProviders;
using Noris.Repo.Classes;
using Noris.Repo.Datastores;
using Noris.Repo.Serialization;
using Noris.Repo.Serialization.Attributes;
using Noris.Repo.DomainModel;
using Noris.Repo.Functions;
using Noris.Repo.Attributes;
using Noris.Repo.Messages;
using Noris.Repo.Messages.SystemMessages;
using Noris.Repo.Logger;
using Noris.Repo.Triggers;
using Noris.Ext;
using Noris.Cyvelin.Srv.Extensions;
using Noris.LCS.Base.WorkflowTasks.WarehouseAutomationController;
using Noris.LCS.Manufacturing.CustomBrowser;
using Noris.LCS.WareHouse.Support;
using Noris.Mozaik.Base.ErpUI.DocumentManagement;
using Noris.Mozaik.Base.ErpUI.AppTasks.WpfTasks;
using Noris.LCS.Base.WpfTasks;
using LCS.WMS.WpfApp.Classes;
using Noris.Mozaik.Base.Service.DataTypes;
using Noris.Mozaik.Base.ErpUI.RightsUI;
using Noris.LCS.Base.WpfTasks.Mobile;
using Noris.Mozaik.Base.WpfControls;
using LCS.WMS.Enum;
using Noris.LCS.Manufacturing.Classes;
using Noris.Mozaik.Base.ErpUI.PrintUI;
using LCS.WMS.Mobile.Classes;
using Cyvelin.WMS;
using Cyvelin.WMS.Classes;
using Cyvelin.WMS.Classes.DbClasses;
using Cyvelin.WMS.Automation;
using MassDataChangeLibrary;
using LCS.WMS.TestingLaboratory.Mobile;

using Noris.LCS.Base.WorkflowTasks;
using Noris.LCS.Base.Estates;
using Noris.LCS.Base.WorkflowTasks.AppTasks;
using Noris.LCS.Manufacturing.Archiving;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Class extender for customer orders; it subscribes to no events and only holds the number of
    /// a dynamic relation.
    /// </summary>
    public class CustomerOrderCE : INrsClassExtender, IClassExtenderBase
    {
        private WeakReference<NrsInstance> _InstWeakReference;

        #region Properties

        /// <summary>
        /// Weak reference so the extender does not prolong the instance's lifetime; null after
        /// collection.
        /// </summary>
        private NrsInstance Inst
		{
			get
			{
				NrsInstance inst;
				return (this._InstWeakReference.TryGetTarget(out inst) ? inst : null);
			}
		}

        #endregion Properties

        #region Public Methods

        public void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e)
		{
			NrsInstance instance = sender as NrsInstance;
			if (instance != null)
			{
				this._InstWeakReference = new WeakReference<NrsInstance>(instance);
			}
		}
		#endregion Public Methods

        #region Nested Types
        public class DynamicRelations
        {
            public class Master
            {
                public class UDA
                {
                    public const int AtestRem = 25082;
                }
            }
        }
        #endregion
    }
}
