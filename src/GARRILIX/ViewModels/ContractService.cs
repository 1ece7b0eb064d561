namespace GARRILIX.ViewModels
{
    public class ContractService
    {
        public ContractService(int serviceID, string service)
        {
            ServiceID = serviceID;
            Service = service;
        }
        public int ServiceID { get; set; }
        public string Service { get; set; }

    }
    public class CtxServiceAndResources
    {
        public CtxServiceAndResources(Models.ContractServiceResource csr, System.Collections.Generic.IEnumerable<Models.ContractServiceResource> rsx)
        {
            Csr = csr;
            this.CtxID = csr.CtxID;
            this.CtxService = csr.CtxDescription;
            this.ResourceList = new System.Collections.Generic.List<Models.ContractServiceResource>();
            foreach (Models.ContractServiceResource r in rsx)
            {
                this.ResourceList.Add(r);
            }
        }
        private Models.ContractServiceResource Csr { get; set; }
        public int CtxID { get; set; }
        public string CtxService { get; set; }
        public System.Collections.Generic.List<Models.ContractServiceResource> ResourceList { get; set; }
    }
}
