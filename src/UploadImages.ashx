<%@ WebHandler Language="C#" Class="LanraVex.Modules.LanraVexGallery.UploadImages" %>
