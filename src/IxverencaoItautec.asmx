<%@ WebService Language="C#" CodeBehind="IxverencaoItautec.cs" Class="BrateVel.IxverencaoItautec" %>
