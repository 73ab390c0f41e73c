/*
 * XML model of the supported-product list: a Result code and a list of countries, each with its
 * own base URL, manual URL and products. Deserialize reads a stream or a file, and Error turns the
 * Result string into a CooperationSystemServerError. ProductExpand pairs a product with its
 * country's URLs. ProductExpand and Product each define equality on chosen fields only.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using EasySetup.Core.Log;
using System;
using System.IO;
using System.Text;

namespace EasySetup.Core.CooperationSystem
{
    [XmlRoot("ProductInfo")]
    public class ProductInfo
    {
        private const string RESULT_CODE_SUCCESS = "0";
        private const string RESULT_CODE_UNSUPPORTED_REGION = "1010";
        private const string RESULT_CODE_UNSUPPORTED_OS = "0200";

        /// <summary>
        /// SupportModelRequestService uses ResultCodeSuccess when it builds an empty product list.
        /// </summary>
        public static string ResultCodeSuccess { get { return RESULT_CODE_SUCCESS; } }
        public static string ResultCodeUnsupportedRegion { get { return RESULT_CODE_UNSUPPORTED_REGION; } }
        public static string ResultCodeUnsupportedOS { get { return RESULT_CODE_UNSUPPORTED_OS; } }

        [XmlElement("Result")]
        public string Result { get; set; }

        [XmlArray("ProductInfoCountries")]
        [XmlArrayItem("ProductInfoCountry")]
        public List<ProductInfoCountry> ProductInfoCountries { get; set;}

        public CooperationSystemServerError Error
        {
            get
            {
                // Matching is by exact string: "0" maps to None, "0200" to UnsupportedOS and
                // "1010" to UnsupportedRegion. Anything else, including null or "200", maps to
                // Undefined.
                switch (Result)
                {
                    case RESULT_CODE_SUCCESS:
                        return CooperationSystemServerError.None;
                    case RESULT_CODE_UNSUPPORTED_OS:
                        return CooperationSystemServerError.UnsupportedOS;
                    case RESULT_CODE_UNSUPPORTED_REGION:
                        return CooperationSystemServerError.UnsupportedRegion;
                    default:
                        return CooperationSystemServerError.Undefined;
                }
            }
        }


        /// <summary>
        /// Any exception is logged as critical and a ProductInfo with an empty country list is
        /// returned, so callers can loop over the countries without a null check. Disposing the
        /// reader also closes the stream.
        /// </summary>
        public static ProductInfo Deserialize(Stream stream)
        {
            try
            {
                using (var streamReader = new StreamReader(stream, Encoding.UTF8))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ProductInfo));
                    var result = serializer.Deserialize(streamReader) as ProductInfo;
                    DebugLog.WriteLog("Perform serialization of ProductInfo", DebugLog.LogTypeTrace, result);
                    return result;
                }
            }
            catch (Exception e)
            {
                DebugLog.WriteLog("Failed to deserialize ProductInfo.", DebugLog.LogTypeCritical, e);
                return new ProductInfo
                {
                    Result = RESULT_CODE_SUCCESS,
                    ProductInfoCountries = new List<ProductInfoCountry>()
                    {
                       
                    }
                };
            }
        }

        /// <summary>
        /// Opening the file happens outside the stream overload's try, so a missing file throws
        /// here; SupportModelRequestService checks File.Exists first.
        /// </summary>
        public static ProductInfo Deserialize(string filePath)
        {
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return Deserialize(fs);
            }
        }
    }

    /// <summary>
    /// All products in ProductList share this country's BaseURL and ManualURL.
    /// </summary>
    public class ProductInfoCountry
    {
        [XmlElement("BaseURL")]
        public string BaseURL { get; set; }
        [XmlElement("ManualURL")]
        public string ManualURL { get; set; }
        [XmlElement("CountryType")]
        public string CountryType { get; set; }

        [XmlArray("ProductList")]
        [XmlArrayItem("Product")]
        public List<Product> ProductList { get; set; }
    }

    /// <summary>
    /// Carries a product together with the URLs of the country it came from.
    /// </summary>
    public class ProductExpand : IEquatable<ProductExpand>
    {
        public Product Product { get; }
        public string BaseURL { get; }
        public string ManualURL { get; }

        public ProductExpand(Product product, string baseURL, string manualURL)
        {
            Product = product;
            BaseURL = baseURL;
            ManualURL = manualURL;
        }

        /// <summary>
        /// Equality looks only at Product, so the same product from two countries with different
        /// URLs counts as equal.
        /// </summary>
        public bool Equals(ProductExpand other)
        {
            if(other == null) return false;
            return Product.Equals(other.Product);
        }

        /// <summary>
        /// Runtime types must match exactly, so an object of a derived type never equals a
        /// ProductExpand.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            return Equals(obj as ProductExpand);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class Product : IEquatable<Product>
    {
        [XmlElement("Name")]
        public string Name { get; set; }
        [XmlElement("Code")]
        public string Code { get; set; }
        [XmlElement("ImageURL")]
        public string ImageURL { get; set; }
        [XmlArray("MdlList")]
        [XmlArrayItem("Mdl")]
        public List<string> MdlList { get; set; }
        [XmlArray("DeviceList")]
        [XmlArrayItem("Device")]
        public List<string> DeviceList { get; set; }

        /// <summary>
        /// Compares Name, Code and ImageURL with ordinal, case-sensitive equality, where two nulls
        /// count as equal; MdlList and DeviceList are ignored.
        /// </summary>
        public bool Equals(Product other)
        {
            if (other == null) return false;
            if (string.Equals(Name, other.Name) && string.Equals(Code, other.Code) && string.Equals(ImageURL, other.ImageURL))
                return true;
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            return Equals(obj as Product);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
