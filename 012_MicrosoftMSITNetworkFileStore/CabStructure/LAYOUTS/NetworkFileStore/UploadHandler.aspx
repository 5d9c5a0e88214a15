<%@ Page Language="C#" Inherits="Microsoft.MSIT.NetworkFileStore.UploadHandler.SilverLightUpload" AutoEventWireup="true" %>
