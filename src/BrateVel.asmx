<%@ WebService Language="C#" CodeBehind="BrateVel.asmx.cs" Class="BrateVel.CyroNex" %>
