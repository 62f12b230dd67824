<%@ Control Language="C#" AutoEventWireup="true" Inherits="LanraVex.Modules.LanraVexGallery.ViewLanraVexGallery" %>
<asp:PlaceHolder ID="phGallery" runat="server" />
