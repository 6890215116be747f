-- Belnenor: the database ServicioImprimirComanda reads. Batches are separated by GO lines.
CREATE DATABASE Belnenor
GO
USE Belnenor
GO
CREATE TABLE RestaurantImprimirAPP (idComanda int, Imprimir bit)
GO
CREATE TABLE RestaurantComandaDetalle (idComanda int, Cantidad int, Descripcion varchar(100), RutaImpresion varchar(100))
GO
CREATE PROCEDURE dbo.SPRestaurantRutasImpresion @idComanda int AS
SELECT DISTINCT RutaImpresion FROM RestaurantComandaDetalle WHERE idComanda = @idComanda
GO
CREATE PROCEDURE dbo.SPRestaurantImprimirComanda @idComanda int, @Ruta varchar(100) AS
SELECT Cantidad, Descripcion FROM RestaurantComandaDetalle WHERE idComanda = @idComanda AND RutaImpresion = @Ruta
GO
