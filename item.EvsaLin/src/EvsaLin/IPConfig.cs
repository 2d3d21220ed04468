/*
 * Plain holder for an address, subnet mask and gateway, all as strings.
 */
namespace item.EvsaLin {
    public class IPConfig {

        public string Address { get; set; }
        public string SubnetMask { get; set; }
        public string Gateway { get; set; }
    }
}
