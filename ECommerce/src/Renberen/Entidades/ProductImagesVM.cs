namespace Renberen.Entidades
{
    /// <summary>
    /// One product image. ResourceLink is the S3 key.
    /// </summary>
    public class ProductImagesVM
    {
        public string ResourceLink { get; set; }
        public bool Featured { get; set; }
    }
}
