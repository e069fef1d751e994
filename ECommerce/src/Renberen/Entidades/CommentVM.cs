using System;

namespace Renberen.Entidades
{
    /// <summary>
    /// A product review. Points is the rating given.
    /// </summary>
    public class CommentVM
    {
        public string Resume { get; set; }
        public string NickName { get; set; }
        public string Comment { get; set; }
        public DateTime Date { get; set; }
        public decimal Points { get; set; }
    }
}
