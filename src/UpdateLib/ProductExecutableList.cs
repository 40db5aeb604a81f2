using System;
using System.Collections.Generic;
using Torlalor.UpdateManager.Remoting;

namespace Torlalor.UpdateManager.UpdateLib.UpdateModel
{
    /// <summary>
    /// The executable of a product.
    /// </summary>
    [Serializable]
    public class ProductExecutableName
    {
        public string ProductId { get; set; }

        public string ExecutableName { get; set; }
    }

    /// <summary>
    /// Lists the products' executables from the product registry.
    /// </summary>
    public class ProductExecutableList
    {
        public IList<ProductExecutableName> GetProductExecutableName()
        {
            return RemotingProvider.GetProvider<IProductRegistry>().GetProductExecutableNames();
        }
    }
}
