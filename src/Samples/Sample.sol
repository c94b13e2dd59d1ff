<?xml version="1.0" encoding="utf-8"?>
<Solution>
  <Module ID="11000" Name="GlobalCommunication" StrModuleName="GlobalCommunicationModule" />
  <Module ID="12000" Name="GlobalCamera" StrModuleName="GlobalCameraModule" />
  <Module ID="13000" Name="GlobalVariable" StrModuleName="GlobalVariableModule" />
  <Module ID="14000" Name="LightSource" StrModuleName="LightSourceModule" />
  <Module ID="14200" Name="GlobalTrigger" StrModuleName="GlobalTriggerModule" />
  <Procedure ID="10000" Name="Procedure1" StrModuleName="" IsEnabled="true" />
</Solution>
