/*
 * Lists the four pagination styles a carousel gallery can select, each named by a lowercase
 * identifier.
 */
using Newtonsoft.Json;
using System.Web;

namespace LanraVex.Modules.LanraVexGallery.CarouselGallery.Models
{
    public enum CarouselPaginationType
    {
        bullets,
        dynamicBullets,
        fraction,
        progressbar
    }
}
