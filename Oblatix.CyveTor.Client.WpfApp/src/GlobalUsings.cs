// The client is configured by the migrator's ApplicationConfigurator: one configurator for both programs.
global using CyveTor.Client.Win.Migrator.Infrastructure;
