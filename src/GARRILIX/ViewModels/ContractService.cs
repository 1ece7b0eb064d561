/*
 * Two small holders for contract services. One pairs a service ID with its name. The other takes a
 * contract service resource and copies the resources given with it into a list of its own, under
 * that resource's CtxID and description.
 */
using System.Collections.Generic;
using GARRILIX.Models;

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
        public CtxServiceAndResources(ContractServiceResource csr, IEnumerable<ContractServiceResource> rsx)
        {
            Csr = csr;
            this.CtxID = csr.CtxID;
            this.CtxService = csr.CtxDescription;
            this.ResourceList = new List<ContractServiceResource>();
            // The sequence is enumerated once here, so a lazy query runs now and later changes to
            // its source do not reach ResourceList.
            foreach (ContractServiceResource r in rsx)
            {
                this.ResourceList.Add(r);
            }
        }
        private ContractServiceResource Csr { get; set; }
        public int CtxID { get; set; }
        public string CtxService { get; set; }
        public List<ContractServiceResource> ResourceList { get; set; }
    }
}
