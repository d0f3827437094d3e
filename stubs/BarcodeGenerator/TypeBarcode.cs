// Stand-in for the br.com.arcnet barcode generator: the symbologies the callers ask for.
namespace br.com.arcnet.barcodegenerator
{
    public enum TypeBarcode
    {
        CODE39 = 1
    }
}
